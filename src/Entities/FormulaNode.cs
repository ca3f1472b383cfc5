/*
 * Builds a tree of formula parts, where each node holds a name, a computed result, a location and
 * display flags, and links to its parent and children. Nodes can be deep-copied, reduced to a
 * RootCell, or serialized to indented JSON. A set of read-only WPF_ properties gives display text
 * for the UI.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace BrateLin.Entities
{
    public class FormulaNode
    {
       /// <summary>
       /// Parent and Children refer to each other. Object reference preservation writes each node
       /// once and uses $ref links after that, which keeps serialization out of a reference loop.
       /// </summary>
       public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
       {
          Formatting = Formatting.Indented,
          PreserveReferencesHandling = PreserveReferencesHandling.Objects
       };

       /// <summary>
       /// Вид узла, заданного текстом (не разбором формулы)
       /// </summary>
       public enum NodeTypeEnum
       {
          String
       }

       public FormulaNode()
       {
       }

       /// <summary>
       /// Type stores the enum name, so a node built this way has Type "String" and the same text
       /// as both names.
       /// </summary>
       public FormulaNode(NodeTypeEnum type, string text)
       {
          Type = type.ToString();
          ShortName = text;
          FullName = text;
       }

       public string ShortName { get; set; } = string.Empty;

        public string RootFormulaText { get; set; }

        public string FullName { get; set; }

        public object Result { get; set; }

        public int Depth { get; set; }
        public Location Location { get; set; }

        public bool IsCalculated { get; set; }

        public bool IsErrorResult { get; set; }

        public bool IsLinkedLocation { get; set; }

        public bool IsFilePath { get; set; }
        
        public bool IsAskedOpen { get; set; }

        public bool IsBold { get; set; }
        
        public bool IsSub { get; set; }


        //сведения для SMART_RANGE
        public string SRTableName { get; set; }
        
        public string[] SRColumns { get; set; }
        
        public string[] SRSpecifiers { get; set; }

        public FormulaNode Parent { get; set; }

        public string Type { get; set; }

        public int StartIndex { get; set; }

        public int Length { get; set; }

        [JsonProperty]
        public ObservableCollection<FormulaNode> Children = new ObservableCollection<FormulaNode>();
       
       public string WPF_ShortName => ShortName;

       public string WPF_Result
       {
          get
          {
             // A null Result is shown as an empty string.
             var res = Result?.ToString() ?? string.Empty; 
             if(res != "<пусто>" && IsSub) //инверсия удобна для визуального неопытного пользователя, для внутренней логики есть isSub
                if (res.Length > 0)
                   if (double.TryParse(res, out double number)) // ошибка или текст показываются как есть
                      res = (number * -1d).ToString();
             return res;
          }
       }
        public string WPF_Location => Location?.ToString() ?? string.Empty;

        public bool WPF_IsBold => IsBold;
        /// <summary>
        /// Clones the subtree below this node. Location and the SR arrays are copied, but Result is
        /// shared by reference.
        /// </summary>
        public FormulaNode Copy()
       {
          var formulaNode = new FormulaNode
          {
             ShortName = ShortName,
             RootFormulaText = RootFormulaText,
             FullName = FullName,
             Result = Result,
             Depth = Depth,
             Location = Location?.Clone(),
             IsCalculated = IsCalculated,
             IsErrorResult = IsErrorResult,
             IsLinkedLocation = IsLinkedLocation,
             IsFilePath = IsFilePath,
             IsAskedOpen = IsAskedOpen,
             IsBold = IsBold,
             IsSub = IsSub,
             SRTableName = SRTableName,
             SRColumns = SRColumns?.ToArray(),
             SRSpecifiers = SRSpecifiers?.ToArray(),
             Type = Type,
             StartIndex = StartIndex,
             Length = Length,
             Parent = Parent,
             Children = new ObservableCollection<FormulaNode>(
                Children.Select(c => c.Copy())) 
          };
          // The recursive copies still point at the original nodes, so each one is re-parented
          // onto the new node.
          foreach (var child in formulaNode.Children)
             child.Parent = formulaNode;
          
          return formulaNode;
       }

       public RootCell CopyBase()
       {
          // The Location object is shared, not cloned, and InnerFormula is left unset.
          var rootCell = new RootCell
          {
             ShortName = ShortName,
             FullName = FullName,
             Location = Location
          };
          return rootCell;
       }
       public string ToJson()
       {
          // Serializes this node and its whole subtree, including Parent links, using the shared
          // settings.
          return JsonConvert.SerializeObject(this,JsonSettings);
       }
    }
}
