/*
 * Describes a cell or range address, which may carry a bracketed workbook name or a FileLocation
 * for an external file. It renders the address as Excel reference text and can expand it into
 * CellPosition values. Every constructor and every CellsLink assignment reclassifies the address,
 * so IsRange and IsLine follow the current text. Equality covers workbook, sheet, cell text and
 * file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BrateLin.Entities
{
    public sealed class Location
    {
        public Location()
        {
        }

        public Location(string worksheetName, string cellsLink)
        {
            if (string.IsNullOrWhiteSpace(worksheetName))
            {
                throw new ArgumentNullException(nameof(worksheetName));
            }

            if (string.IsNullOrWhiteSpace(cellsLink))
            {
                throw new ArgumentNullException(nameof(cellsLink));
            }

            WorksheetName = worksheetName;
            CellsLink = cellsLink;
            // Classifies the address, for example as a single cell or a range.
            DetermineAddressType(cellsLink);
        }

        /// <summary>
        /// Расположение ячейки Excel в книге (адрес без "$")
        /// </summary>
        public static Location From(dynamic range, Microsoft.Office.Interop.Excel.Workbook workbook)
        {
            // The sheet name's single quotes are doubled, as Excel does inside a quoted reference.
            // The dollar signs are removed from the address, so "$A$1:$B$2" becomes "A1:B2".
            string worksheetName = range.Worksheet.Name;
            string address = range.Address;
            return new Location(workbook.Name, worksheetName.Replace("'", "''"), address.Replace("$", ""));
        }

        public Location(string workbookName, string worksheetName, string cellsLink)
        {
            if (string.IsNullOrWhiteSpace(workbookName))
            {
                throw new ArgumentNullException(nameof(workbookName));
            }

            if (string.IsNullOrWhiteSpace(worksheetName))
            {
                throw new ArgumentNullException(nameof(worksheetName));
            }

            if (string.IsNullOrWhiteSpace(cellsLink))
            {
                throw new ArgumentNullException(nameof(cellsLink));
            }

            // The workbook name is stored already bracketed: "Data.xlsx" becomes "[Data.xlsx]".
            // ExcelPathStyleLink depends on this.
            WorkbookName = '[' + workbookName + ']';
            WorksheetName = worksheetName;
            CellsLink = cellsLink;
            DetermineAddressType(cellsLink);
        }

        public Location(string filePath, string fileName, string worksheetName, string cellsLink)
        {
          // This constructor does not check the sheet or cells text. A null cellsLink reaches the
          // Contains call during classification.
          FileLocation = new FileLocation(filePath, fileName);
          WorksheetName = worksheetName;
          CellsLink = cellsLink;
          DetermineAddressType(cellsLink);
        }

        public bool IsRange { get; private set; }

        public bool IsLine { get; private set; }

        public FileLocation FileLocation { get; set; }

        public string WorkbookName { get; set; }

        public string WorksheetName { get;set; }

        private string _cellsLink;
        public string CellsLink
        {
           get => _cellsLink;
            set
            {
                _cellsLink = value;
                // The classification is recomputed on every assignment.
                DetermineAddressType(value);
            }
        }

      

        // Excel string formula representation of the Location object
        //  e.g. '[Data.xlsx]Данные'!h18:i18
        public string ExcelPathStyleLink
        {
          get
          {
            // Without a file, the bracketed WorkbookName is placed directly in front of the sheet
            // name.
            if (FileLocation == null)
              return '\'' + WorkbookName + WorksheetName + '\'' + '!' + CellsLink;

            return '\'' + FileLocation.ExcelStyleLink  + WorksheetName + '\'' + '!' + CellsLink;
          }
          // The setter stores nothing, so the text is always rebuilt from the current properties.
          set { }
        }
        // e.g. [Data.xlsx]Данные!h18:i18
        public string ExcelStyleLink
        {
          get
          {
                bool NeedsQuotes(string input)
                {
                    // Null or empty text, or any character outside ASCII letters, digits and
                    // underscore, needs quotes. "Sheet1" passes, while "Данные" or "My Sheet"
                    // needs quotes.
                    return string.IsNullOrEmpty(input) || Regex.IsMatch(input, @"[^a-zA-Z0-9_]");
                }
                
                // This branch ignores WorkbookName, so the reference names only the sheet.
                if (FileLocation == null)
                {
                    // No workbook filename available, assume reference within the same sheet
                    if (!NeedsQuotes(WorksheetName))
                    {
                        return WorksheetName + '!' + CellsLink;
                    }

                    return '\'' + WorksheetName + '\'' + '!' + CellsLink;
                }

                // Any file name with an extension contains a dot, so it takes the quoted path.
                // Path "", file "Data.xlsx", sheet "Sheet1" and cells "A1" give
                // '[Data.xlsx]Sheet1'!A1.
                if (string.IsNullOrEmpty(FileLocation.FilePath) &&
                    !NeedsQuotes(WorksheetName) && !NeedsQuotes(FileLocation.FileName))
                {
                    return FileLocation.ExcelStyleLink + WorksheetName + '!' + CellsLink;
                }

                return '\'' +  FileLocation.ExcelStyleLink +  WorksheetName + '\'' + '!' + CellsLink;
            }
            set { }
        }
      
        public override string ToString()
      {
        bool NeedsQuotes(string input)
        {
            return string.IsNullOrEmpty(input) || System.Text.RegularExpressions.Regex.IsMatch(input, @"[^a-zA-Z0-9_]");
        }

        // An unset or empty address renders as nothing, even when a sheet is set.
        if (string.IsNullOrEmpty(CellsLink))
        {
            return String.Empty;
        }

        if (FileLocation == null)
        {
            // No workbook URL available, so use workbook name.
            return ExcelStyleLink;
        }
        
        bool worksheetNameNeedsQuotes = NeedsQuotes(WorksheetName);
        bool workbookUrlNeedsQuotes = NeedsQuotes(FileLocation.FileName);
    
        if (worksheetNameNeedsQuotes || workbookUrlNeedsQuotes)
        {
            // The file path and name are hidden behind "[...]" to keep the display short. File
            // "a.xlsx" with sheet "S1" gives '[...]S1'!A1.
            return "'[...]" + WorksheetName + "'!" + CellsLink;
        }

        return "[...]" + WorksheetName + '!' + CellsLink;
      }

        private bool Equals(Location other)
        {
            // The static Equals overload compares the FileLocation values and accepts null on
            // either side.
            return WorkbookName == other.WorkbookName && WorksheetName == other.WorksheetName && CellsLink == other.CellsLink && Equals(FileLocation, other.FileLocation);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            return obj is Location other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = FileLocation != null ? FileLocation.GetHashCode() : 0;
                // Unchecked arithmetic lets the multiply-by-397 chain wrap on overflow instead of
                // throwing.
                hashCode = (hashCode * 397) ^ (WorkbookName?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ WorksheetName.GetHashCode();
                hashCode = (hashCode * 397) ^ CellsLink.GetHashCode();
                return hashCode;
            }
        }

        private void DetermineAddressType(string cellsLink)
        {
           if (cellsLink.Contains(':'))
            {
               // Only a whole-row reference with the same number on both sides matches. "5:5"
               // marks a line, while "5:7" and "A1:B2" are ranges and "A1" is neither.
               string rowLinePattern = @"^(\d+):\1$";
               if (Regex.IsMatch(cellsLink, rowLinePattern))
               {
                    IsLine = true;
                    IsRange = false;
                    return;
                }

                IsLine = false;
                IsRange = true;
            }
            else
            {
                IsLine = false;
                IsRange = false;
            }
        }

        /// <summary>
        /// Each position is tied to the sheet name only, so workbook and file information is
        /// dropped in the conversion.
        /// </summary>
        public static implicit operator CellPosition[](Location location)
        {
           var cells = new List<CellPosition>();
           var worksheetName = location.WorksheetName;

           foreach (var cellPosition in CellPosition.ParseCellRangeRegex(location.CellsLink))
           {
              var row = cellPosition.row;
              var col = cellPosition.col;
              cells.Add(new CellPosition(worksheetName, row, col));
           }

           return cells.ToArray();
        }

        public Location Clone()
        {
         // FileLocation is shared, not cloned. CellsLink is assigned after IsRange and IsLine, so
         // its setter reclassifies the address anyway.
         return new Location
         {
            IsRange = IsRange,
            IsLine = IsLine,
            FileLocation = FileLocation,
            WorkbookName = WorkbookName,
            WorksheetName = WorksheetName,
            CellsLink = CellsLink,
            ExcelPathStyleLink = ExcelPathStyleLink,
            ExcelStyleLink = ExcelStyleLink
         };
        }
    }
}
