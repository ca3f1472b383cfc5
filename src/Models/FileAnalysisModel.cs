/*
 * Holds the results of a file analysis as bindable properties: text values for the file name, the
 * file size and the size of each kind of part, and integer counts for styles and named ranges.
 * Every public property uses the same pattern: a private backing field, a setter that compares the
 * new value with the stored one, and a call to OnPropertyChanged only when they differ. Whoever
 * fills the model sets the properties one at a time. Each real change raises its own
 * PropertyChanged event.
 */
using System.ComponentModel;

namespace BrateLin.Models
{
    public class FileAnalysisModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The size fields are strings, so the model stores and returns whatever text it is given;
        /// any formatting of numbers happens before assignment.
        /// </summary>
        private string _fileName;
        private string _fileSize;
        private string _picturesSize;
        private string _chartsSize;
        private string _stylesSize;
        private string _themesSize;
        private string _workbookMetadataSize;
        private string _calcChainSize;
        private string _sharedStringSize;
        private string _cellMetadataSize;
        private string _vbaSize;
        private string _otherSize;
        /// <summary>
        /// Count fields start at 0 and string fields start at null until a setter runs.
        /// </summary>
        private int _customStyles;
        private int _usedStyles;
        private int _maxStyleId;
        private int _namedRanges;
        private int _hiddenNamedRanges;
        private int _externalNamedRanges;
        private int _rowCountUntilTheEnd;

        public string FileName
        {
            get => _fileName;
            set
            {
                // String inequality compares content, so assigning an equal string raises no
                // event. Assigning null over null also raises none.
                if (_fileName != value)
                {
                    _fileName = value;
                    // nameof keeps the event argument equal to the property name, which is the
                    // name a binding listens for.
                    OnPropertyChanged(nameof(FileName));
                }
            }
        }

        /// <summary>
        /// Like FileName, this is stored as text and not parsed, so no size arithmetic is possible
        /// on it here.
        /// </summary>
        public string FileSize
        {
            get => _fileSize;
            set
            {
                if (_fileSize != value)
                {
                    _fileSize = value;
                    OnPropertyChanged(nameof(FileSize));
                }
            }
        }

        /// <summary>
        /// Because the field starts at 0, setting 0 on a new instance raises no event. Setting 5
        /// raises one, and setting 5 again raises nothing.
        /// </summary>
        public int CustomStyles
        {
            get => _customStyles;
            set
            {
                if (_customStyles != value)
                {
                    _customStyles = value;
                    OnPropertyChanged(nameof(CustomStyles));
                }
            }
        }

        public int UsedStyles
        {
            get => _usedStyles;
            set
            {
                if (_usedStyles != value)
                {
                    _usedStyles = value;
                    OnPropertyChanged(nameof(UsedStyles));
                }
            }
        }

        /// <summary>
        /// Stored as given. No check relates it to CustomStyles or UsedStyles.
        /// </summary>
        public int MaxStyleId
        {
            get => _maxStyleId;
            set
            {
                if (_maxStyleId != value)
                {
                    _maxStyleId = value;
                    OnPropertyChanged(nameof(MaxStyleId));
                }
            }
        }

        /// <summary>
        /// NamedRanges, HiddenNamedRanges and ExternalNamedRanges are independent counters. The
        /// class accepts any int for each, negatives included, and never checks that the hidden or
        /// external counts stay within the total.
        /// </summary>
        public int NamedRanges
        {
            get => _namedRanges;
            set
            {
                if (_namedRanges != value)
                {
                    _namedRanges = value;
                    OnPropertyChanged(nameof(NamedRanges));
                }
            }
        }

        public int HiddenNamedRanges
        {
            get => _hiddenNamedRanges;
            set
            {
                if (_hiddenNamedRanges != value)
                {
                    _hiddenNamedRanges = value;
                    OnPropertyChanged(nameof(HiddenNamedRanges));
                }
            }
        }

        public int ExternalNamedRanges
        {
            get => _externalNamedRanges;
            set
            {
                if (_externalNamedRanges != value)
                {
                    _externalNamedRanges = value;
                    OnPropertyChanged(nameof(ExternalNamedRanges));
                }
            }
        }

        /// <summary>
        /// The part-size properties from here through OtherSize repeat the string pattern: compare,
        /// store, then notify once per real change.
        /// </summary>
        public string PicturesSize
        {
            get => _picturesSize;
            set
            {
                if (_picturesSize != value)
                {
                    _picturesSize = value;
                    OnPropertyChanged(nameof(PicturesSize));
                }
            }
        }

        public string ChartsSize
        {
            get => _chartsSize;
            set
            {
                if (_chartsSize != value)
                {
                    _chartsSize = value;
                    OnPropertyChanged(nameof(ChartsSize));
                }
            }
        }

        public string StylesSize
        {
            get => _stylesSize;
            set
            {
                if (_stylesSize != value)
                {
                    _stylesSize = value;
                    OnPropertyChanged(nameof(StylesSize));
                }
            }
        }

        public string ThemesSize
        {
            get => _themesSize;
            set
            {
                if (_themesSize != value)
                {
                    _themesSize = value;
                    OnPropertyChanged(nameof(ThemesSize));
                }
            }
        }

        public string CalcChainSize
        {
            get => _calcChainSize;
            set
            {
                if (_calcChainSize != value)
                {
                    _calcChainSize = value;
                    OnPropertyChanged(nameof(CalcChainSize));
                }
            }
        }

        public string WorkbookMetadataSize
        {
            get => _workbookMetadataSize;
            set
            {
                if (_workbookMetadataSize != value)
                {
                    _workbookMetadataSize = value;
                    OnPropertyChanged(nameof(WorkbookMetadataSize));
                }
            }
        }

        /// <summary>
        /// The backing field is named in the singular, but the event carries "SharedStringsSize",
        /// the property's own name, so bindings to this property are refreshed.
        /// </summary>
        public string SharedStringsSize
        {
            get => _sharedStringSize;
            set
            {
                if (_sharedStringSize != value)
                {
                    _sharedStringSize = value;
                    OnPropertyChanged(nameof(SharedStringsSize));
                }
            }
        }

        public string CellMetadataSize
        {
            get => _cellMetadataSize;
            set
            {
                if (_cellMetadataSize != value)
                {
                    _cellMetadataSize = value;
                    OnPropertyChanged(nameof(CellMetadataSize));
                }
            }
        }

        public string VBASize
        {
            get => _vbaSize;
            set
            {
                if (_vbaSize != value)
                {
                    _vbaSize = value;
                    OnPropertyChanged(nameof(VBASize));
                }
            }
        }

        /// <summary>
        /// The class never derives this value from the other sizes; it holds only what the caller
        /// assigns.
        /// </summary>
        public string OtherSize
        {
            get => _otherSize;
            set
            {
                if (_otherSize != value)
                {
                    _otherSize = value;
                    OnPropertyChanged(nameof(OtherSize));
                }
            }
        }

        /// <summary>
        /// Null until a listener subscribes, in which case setters change the field silently.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Raised synchronously on whichever thread ran the setter, so listeners run before
            // that setter returns.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
