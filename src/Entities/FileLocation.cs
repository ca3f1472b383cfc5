/*
 * Identifies a workbook file by directory path and file name, and renders them as a joined path or
 * as Excel's external-link prefix. Equality and hashing use both parts, so instances can serve as
 * dictionary keys.
 */
using System;

namespace BrateLin.Entities
{
    public class FileLocation
    {
      

      public string FilePath { get;  }
      public string FileName { get; }
      /// <summary>
      /// No separator is inserted, so FilePath must carry its own: "C:\Data\" plus "a.xlsx" gives
      /// "C:\Data\a.xlsx".
      /// </summary>
      public string FullFilePathName => FilePath+FileName;
      /// <summary>
      /// Only the file name is bracketed, as in Excel external links: "C:\Data\[a.xlsx]".
      /// </summary>
      public string ExcelStyleLink => FilePath+"["+FileName+"]";
      public FileLocation(string filePath, string fileName)
      {
         // Only the file name is required; FilePath may be null or empty.
         if (string.IsNullOrWhiteSpace(fileName))
         {
            throw new ArgumentNullException(nameof(fileName));
        }

         FilePath = filePath;
         FileName = fileName;
      }

      public override string ToString()
      {
          return ExcelStyleLink;
      }

      protected bool Equals(FileLocation other)
      {
         return FilePath == other.FilePath && FileName == other.FileName;
      }

      public override bool Equals(object obj)
      {
         if (ReferenceEquals(null, obj)) return false;
         if (ReferenceEquals(this, obj)) return true;
         // The types must match exactly, so an instance of a derived class never equals a base
         // instance.
         if (obj.GetType() != GetType()) return false;
         return Equals((FileLocation) obj);
      }

      public override int GetHashCode()
      {
         unchecked
         {
             return (FilePath.GetHashCode() * 397) ^ FileName.GetHashCode();
         }
      }
    }
}
