/*
 * Turns an Excel formula string into a tree of FormulaNode objects for display and evaluation.
 * Parse hands the text to XLParser and walks the resulting Irony parse tree with ParseInternal,
 * which dispatches on grammar term names: wrapper terms are passed through, keyword terms are
 * dropped, and leaf tokens become nodes whose Location defaults to the workbook and worksheet
 * given to the constructor. Prefixed references are re-located by GetLocationWithSheetName, and
 * sheet spans like Jan:Mar! are expanded against the active workbook by
 * ProcessingMultipleSheetObj. Chains of same-precedence operators are flattened by
 * GetAllChildrenWithSameSign, and FixNodesDepth finally renumbers every depth from the root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrateLin.Entities;
using BrateLin.Forms;
using BrateLin.Managers;
using ExcelDna.Integration;
using Irony.Parsing;
using Microsoft.Office.Interop.Excel;
using XLParser;
using Application = Microsoft.Office.Interop.Excel.Application;
using Exception = System.Exception;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace BrateLin
{
	/// <summary>
	/// Each instance is bound to one workbook and worksheet, and every reference without a sheet
	/// prefix is located on that sheet.
	/// </summary>
	public sealed class Parser
	{
		private readonly string _worksheetName;
		private readonly string _workbookName;
		private string _fullFormula;

		public Parser(string workbookName, string worksheetName)
		{
			this._workbookName = workbookName;
			this._worksheetName = worksheetName.Replace("'", "''");
		}

		/// <summary>
		/// Разбирает формулу ячейки в дерево частей (глубина от 1: корень - сама ячейка)
		/// </summary>
		public FormulaNode Parse(string formula)
		{
			// Parse is the only method that writes this field, so it holds the most recent formula
			// passed to this instance.
			this._fullFormula = formula;
			var node = this.ParseInternal(ExcelFormulaParser.Parse(formula));
			if (node != null)
			{
				// Depths assigned while nodes are built come from whatever parent existed at that
				// moment, and some nodes are copied or attached later, so this pass overwrites
				// them all from the final tree shape: the root gets 1, its children 2, and so on.
				this.FixNodesDepth(node, 1);
			}
			return node;
		}

		/// <summary>
		/// Pre-order recursion, one level deeper per generation; the recursion depth equals the
		/// height of the tree.
		/// </summary>
		private void FixNodesDepth(FormulaNode node, int depth)
		{
			node.Depth = depth;
			var childDepth = depth + 1;

			foreach (var child in node.Children)
			{
				this.FixNodesDepth(child, childDepth);
			}
		}

		/// <summary>
		/// parent is the node the result will be attached to and is used for Depth and Parent; oper
		/// is the operator token before this operand, passed only where it is known, so a leading
		/// minus can be recorded in IsSub or prefixed to names. A null return means the grammar
		/// node contributes nothing, and every caller filters nulls out.
		/// </summary>
		private FormulaNode ParseInternal(ParseTreeNode node, FormulaNode parent = null, ParseTreeNode oper = null)
		{
			// Keyword terms such as parentheses, commas and operator symbols become null here,
			// which is how they vanish from the Select chains below.
			if (node.Term.GetType() == typeof(KeyTerm))
			{
				return null;
			}

			switch (node.Term.Name)
			{
				// The function's name is taken from the printed call in the FunctionCall branch,
				// so the name leaf itself is dropped.
				case "FunctionName":
				case "RefFunctionName":
				case "UDFToken":
					// if this leaf appears in a function call and we didn't expect it, ignore it
					return null;

				case "Constant":
					// all constants that are leaf nodes go directly into simple expressions 
					var constNode = new FormulaNode()
					{
						ShortName = ExcelFormulaParser.Print(node),
						Type = "Constant",
						Depth = (parent?.Depth ?? 0) + 1,
						StartIndex = node.Span.Location.Position,
						Length = node.Span.Length
					};
					// Without a preceding operator the constant is returned as printed.
					if (oper == null) return constNode;
					// sign is "-" only after a minus; any other operator gives an empty prefix, so
					// in A1-5 the constant becomes -5 while in A1+5 it stays 5.
					var sign = oper.Token.Text == "-" ? oper.Token.Text : "";
					constNode.ShortName = sign + constNode.ShortName;
					if (constNode.FullName != null) constNode.FullName = sign + constNode.FullName;

					if (constNode.Result?.GetType() == typeof(double))
					{
						constNode.Result = (double)constNode.Result * (-1);
					}

					if (constNode.Result?.GetType() == typeof(string))
					{
						// With an empty sign StartsWith is true and Substring(0) leaves the text
						// unchanged; with "-" a leading minus is removed or added.
						if (constNode.Result.ToString().StartsWith(sign))
							constNode.Result = constNode.Result.ToString().Substring(sign.Length);
						else constNode.Result = sign + constNode.Result?.ToString();
					}
					return constNode;

				// The formula body sits at child index 1, so the leading child is skipped; oper is
				// not carried into the body.
				case "FormulaWithEq":
				case "MultiRangeFormula":
					return this.ParseInternal(node.ChildNodes[1], parent);

				case "Arguments":
					// Arguments are attached straight to the parent's Children instead of being
					// returned, so a function node gets its arguments as direct children with no
					// wrapper; the separators are keyword terms and drop out as nulls.
					parent?.Children.AddRange(node.ChildNodes
						.Select(x => this.ParseInternal(x, parent))
						.Where(x => x != null)
						.Select(x => x));
					// Returning null keeps the caller from adding a second copy of the arguments;
					// with no parent the arguments are discarded.
					return null;

				case "Formula":
					// oper is passed on so a sign reaches the wrapped operand.
					return this.ParseInternal(node.ChildNodes[0], parent, oper);

				case "Reference":
					// here the recursion ends - we need to integrate all prefixes into the node (like [Workbook]Worksheet!)
					if (node.ChildNodes[0].Term.Name == "Prefix")
					{
						// child nodes always have relation to the target graph (only file location can be the one to modify)
						var childNode = this.ParseInternal(node.ChildNodes[1], parent);
						if (childNode == null) return null;
						// A result without a Location, such as a constant, needs no prefix
						// handling.
						if (childNode.Location == null) return childNode;
						if ((node.ChildNodes[0].ChildNodes != null) && (node.ChildNodes[0].ChildNodes.Count > 0))
						{
							// A span like Jan:Mar!A1 yields one MultipleSheets node with one child
							// per worksheet between the two names; the node itself gets no
							// Location.
							if (node.ChildNodes[0].ChildNodes[0].Term.Name == "MultipleSheetsToken")
							{
								var worksheets = ProcessingMultipleSheetObj(node.ChildNodes[0].ChildNodes[0]);

								var formulaNode = new FormulaNode()
								{
									ShortName = ExcelFormulaParser.Print(node),
									FullName = ExcelFormulaParser.Print(node),
									Type = "MultipleSheets",
									Depth = (parent?.Depth ?? 0) + 1,
									Parent = parent,
									Location = null,
									StartIndex = node.Span.Location.Position,
									Length = node.Span.Length
								};

								foreach (Worksheet worksheet in worksheets)
								{
									// The shared childNode is re-pointed at each sheet before Copy
									// is taken, so each child is built from that iteration's sheet
									// name; moving the Copy above this line would build every
									// child from the previous sheet.
									childNode.Location.WorksheetName = worksheet.Name.Replace("'", "''");
									var child = childNode.Copy();
									child.ShortName = childNode.Location.ExcelStyleLink;
									formulaNode.Children.Add(child);
								}

								return formulaNode;
							}

							// Same expansion for the quoted form, where the multiple-sheets token
							// is the second child of the prefix.
							if (node.ChildNodes[0].ChildNodes.Count > 1)
							{
								if (node.ChildNodes[0].ChildNodes[1].Term.Name == "MultipleSheetsQuotedToken")
								{
									var worksheets = ProcessingMultipleSheetObj(node.ChildNodes[0].ChildNodes[1]);

									var formulaNode = new FormulaNode()
									{
										ShortName = ExcelFormulaParser.Print(node),
										FullName = ExcelFormulaParser.Print(node),
										Type = "MultipleSheets",
										Depth = (parent?.Depth ?? 0) + 1,
										Parent = parent,
										Location = null,
										StartIndex = node.Span.Location.Position,
										Length = node.Span.Length
									};

									foreach (Worksheet worksheet in worksheets)
									{
										childNode.Location.WorksheetName = worksheet.Name.Replace("'", "''");
										var child = childNode.Copy();
										child.ShortName = childNode.Location.ExcelStyleLink;
										formulaNode.Children.Add(child);
									}
									return formulaNode;
								}
							}
						}

						// The location is rebuilt from the prefix, keeping only the cell part of
						// the bare reference; a #REF! prefix yields null here.
						childNode.Location = GetLocationWithSheetName(node, childNode.Location.CellsLink, this._workbookName);

						childNode.StartIndex = node.Span.Location.Position;
						childNode.Length = node.Span.Length;

						// For a null location the raw prefix token text is put in front of the
						// name so the displayed text still shows it.
						if (childNode?.Location == null)
						{
							childNode.ShortName = node.ChildNodes[0].ChildNodes[0].Token.Text + childNode.ShortName;

							return childNode;
						}

						// A location carrying a file path marks the node as pointing into another
						// workbook.
						if (childNode?.Location.FileLocation != null) childNode.IsFilePath = true;
						childNode.ShortName = childNode.Location.ExcelStyleLink;

						return childNode;
					}
					// Without a prefix the reference body is the first child.
					return this.ParseInternal(node.ChildNodes[0], parent, oper);

				case "Argument":
				case "UDFName":
				case "Cell":
				case "NamedRange":
				case "HRange":
				case "VRange":
					// all nodes here are skipped level - evaluation expects its childs to be real values or operations
					return this.ParseInternal(node.ChildNodes[0], parent, oper);

				case "FunctionCall":
				case "ReferenceFunctionCall":
				case "UDFunctionCall":

					// A call node is tried as binary operation, named function, unary operation
					// and union in that order; anything else becomes an Unknown node.
					if (ExcelFormulaParser.IsBinaryOperation(node))
					{
						// binary operation - operands of the same precedence are collected by the operation precedence function
						if (ExcelFormulaParser.IsRange(node))
						{
							// The Location is first built from the whole printed range on the
							// current sheet and is replaced below only when the range text has a
							// sheet name.
							var rangeNode = new FormulaNode()
							{
								ShortName = ExcelFormulaParser.Print(node),
								FullName = ExcelFormulaParser.Print(node),
								Type = "Range",
								Depth = (parent?.Depth ?? 0) + 1,
								Parent = parent,
								Location = new Location(this._workbookName, this._worksheetName, ExcelFormulaParser.Print(node)),
								StartIndex = node.Span.Location.Position,
								Length = node.Span.Length
							};
							rangeNode.IsSub = oper != null && oper.Token.Text == "-";
							// Children are parsed only to detect structured references; they are
							// kept only in that case.
							rangeNode.Children.AddRange(node.ChildNodes
								.Select(x => this.ParseInternal(x, rangeNode))
								.Where(x => x != null)
								.Select(x => x));

							if (rangeNode.Children.Any(c => c.Type == "StructuredReference"))
							{
								rangeNode.Location = null;
								return rangeNode;
							}

							// For ordinary ranges the endpoints are not separate children; the
							// range is one node with one Location.
							rangeNode.Children.Clear();

							var sheetNode = ExcelFormulaParser.AllNodes(node, "SheetNameQuotedToken")
								.Union(ExcelFormulaParser.AllNodes(node, "SheetNameToken"))
								.FirstOrDefault();

							// A range with no sheet name, such as A1:B2, keeps the current-sheet
							// Location set above.
							if (sheetNode == null) return rangeNode;

							var cellsLink = string.Empty;
							if (node.ChildNodes[0].ChildNodes[0].ChildNodes.Count > 1 && (node.ChildNodes[0].ChildNodes[0].ChildNodes[1].Term.Name == "File" || node.ChildNodes[0].ChildNodes[0].ChildNodes[0].Term.Name == "File"))
							{
								var filePath = ExcelFormulaParser.Print(node.ChildNodes[0].ChildNodes[0]);
								cellsLink = ExcelFormulaParser.Print(node).Remove(0, filePath.Length).Replace("!", "");
							}
							else
							{
								// The prefix text is cut off and any "!" removed, so Sheet2!A1:B2
								// with token Sheet2! gives the cells part A1:B2.
								cellsLink = ExcelFormulaParser.Print(node).Remove(0, sheetNode.Token.Text.Length).Replace("!", "");
							}

							// The first operand's node is passed because GetLocationWithSheetName
							// reads the prefix from its first child.
							rangeNode.Location = GetLocationWithSheetName(node.ChildNodes[0], cellsLink, this._workbookName);

							if (rangeNode?.Location.FileLocation != null) rangeNode.IsFilePath = true;

							return rangeNode;
						}
						var exprNode = new FormulaNode()
						{
							ShortName = ExcelFormulaParser.Print(node),
							FullName = ExcelFormulaParser.Print(node),
							Type = "Expression",
							Depth = (parent?.Depth ?? 0) + 1,
							Parent = parent,
							StartIndex = node.Span.Location.Position,
							Length = node.Span.Length
						};

						exprNode.IsSub = oper != null && oper.Token.Text == "-";
						// Child index 1 is the operator; comparisons are tagged so they can be
						// told apart from arithmetic.
						if (Array.Exists(new[] { ">", "<", "=", "<=", ">=", "<>" }, s => s == node.ChildNodes[1].Term.Name))
							exprNode.Type = "ConditionalExpression";

						var function = ExcelFormulaParser.GetFunction(node);
						var precedence = GetOperationPrecedence(function);

						// Same-precedence operands are flattened into one level, so A1-B1+C1 gives
						// three children, with C1 receiving "+" and B1 receiving "-" as their
						// oper.
						exprNode.Children.AddRange(this.GetAllChildrenWithSameSign(
								precedence,
								node, exprNode)
							.Where(x => x != null)
							.Select(x => x));
						return exprNode;
					}

					if (ExcelFormulaParser.IsNamedFunction(node))
					{
						var printFunction = ExcelFormulaParser.Print(node);
						// named function - just provide a name and children
						var functionNode = new FormulaNode()
						{
							ShortName = printFunction.Substring(0, printFunction.IndexOf('(')),
							FullName = printFunction,
							Type = "Function",
							Depth = (parent?.Depth ?? 0) + 1,
							StartIndex = node.Span.Location.Position,
							Length = node.Span.Length,
							Parent = parent
						};
						functionNode.IsSub = oper != null && oper.Token.Text == "-";
						if (functionNode.IsSub)
						{
							functionNode.FullName = oper.Token.Text + functionNode.FullName;
							functionNode.ShortName = oper.Token.Text + functionNode.ShortName;
						}

						// The name leaf and parentheses return null, and the Arguments child
						// attaches the arguments directly to functionNode.
						functionNode.Children.AddRange(node.ChildNodes
							.Select(x => this.ParseInternal(x, functionNode))
							.Where(x => x != null)
							.Select(x => x));
						return functionNode;
					}

					if (ExcelFormulaParser.IsUnaryOperation(node))
					{
						FormulaNode unaryNode = new FormulaNode();
						if (ExcelFormulaParser.IsUnaryPostfixOperation(node))
						{
							// For a postfix operator such as % the operand is parsed first and
							// then turned into a wrapper: a copy becomes its only child and the
							// node itself is retyped as Function.
							unaryNode = this.ParseInternal(node.ChildNodes[0], parent);
							if (unaryNode == null) return null;
							// for postfix add this nodes as a single child with parentheses
							var copiedUnaryNode = unaryNode.Copy();
							copiedUnaryNode.Depth += 1;

							unaryNode.Children.Clear();
							unaryNode.Children.Add(copiedUnaryNode);

							// Cell links are not parenthesised, so A1% stays A1%, while a constant
							// 5 becomes (5)%.
							if (unaryNode.Type != "CellLink")
							{
								unaryNode.ShortName = "(" + unaryNode.ShortName + ")";
								unaryNode.FullName = "(" + unaryNode.FullName + ")";
							}
							unaryNode.Type = "Function";
							// The wrapper is a computed value, so it must not point at a cell.
							unaryNode.Location = null;

							var operationPostfix = node.ChildNodes[1].Token.Text;
							unaryNode.ShortName = unaryNode.ShortName + operationPostfix;

							if (unaryNode.FullName != null)
							{
								unaryNode.FullName = unaryNode.FullName + operationPostfix;
							}
							else
							{
								unaryNode.FullName = unaryNode.ShortName;
							}

						}

						if (ExcelFormulaParser.IsUnaryPrefixOperation(node))
						{
							// The operand is parsed without oper; the sign is applied to its names
							// below instead.
							unaryNode = this.ParseInternal(node.ChildNodes[1], parent);
							if (unaryNode == null) return null;

							string unaryNodeShortName = ExcelFormulaParser.Print(node.ChildNodes[1]);
							// If the operand was written in parentheses around exactly its own
							// name, the parentheses are kept, so -(A1) shows as -(A1) rather than
							// -A1.
							if (unaryNodeShortName.StartsWith("(") & unaryNodeShortName.EndsWith(")") && unaryNodeShortName.Substring(1, unaryNodeShortName.Length - 2) == unaryNode.ShortName)
							{
								unaryNode.ShortName = unaryNodeShortName;
								unaryNode.FullName = unaryNodeShortName;
							}

							var operationPrefix = node.ChildNodes[0].Token.Text;
							// Only a minus marks the node as subtracted; a leading plus is still
							// prefixed to the names but leaves IsSub false.
							unaryNode.IsSub = operationPrefix == "-";

							unaryNode.ShortName = operationPrefix + unaryNode.ShortName;

							if (unaryNode.FullName != null)
							{
								unaryNode.FullName = operationPrefix + unaryNode.FullName;
							}
						}
						// The span is widened to cover the operator as well as the operand.
						unaryNode.StartIndex = node.Span.Location.Position;
						unaryNode.Length = node.Span.Length;
						unaryNode.Parent = parent;

						return unaryNode;
					}

					if (ExcelFormulaParser.IsUnion(node))
					{
						var unionNode = new FormulaNode()
						{
							ShortName = ExcelFormulaParser.Print(node),
							Type = "Union",
							Depth = (parent?.Depth ?? 0) + 1,
							StartIndex = node.Span.Location.Position,
							Length = node.Span.Length
						};

						// In the call form the union's parts are one level further down, under the
						// first child.
						unionNode.Children.AddRange(node.ChildNodes[0].ChildNodes
							.Select(x => this.ParseInternal(x, unionNode))
							.Where(x => x != null)
							.Select(x => x));

						return unionNode;
					}

					return new FormulaNode()
					{
						ShortName = ExcelFormulaParser.Print(node),
						Type = "Unknown",
						Depth = (parent?.Depth ?? 0) + 1,
						StartIndex = node.Span.Location.Position,
						Length = node.Span.Length
					};

				case "Union":
					var unionNode1 = new FormulaNode()
					{
						ShortName = ExcelFormulaParser.Print(node),
						Type = "Union",
						Depth = (parent?.Depth ?? 0) + 1,
						StartIndex = node.Span.Location.Position,
						Length = node.Span.Length
					};

					unionNode1.Children.AddRange(node.ChildNodes
						.Select(x => this.ParseInternal(x, unionNode1))
						.Where(x => x != null)
						.Select(x => x));

					return unionNode1;

				case "CellToken":
					var cellNode = new FormulaNode()
					{
						ShortName = node.Token.Text,
						Type = "CellLink",
						Depth = (parent?.Depth ?? 0) + 1,
						Location = new Location(this._workbookName, this._worksheetName, node.Token.Text),
						StartIndex = node.Span.Location.Position,
						Length = node.Span.Length,
						Parent = parent
					};
					// The cell is located on the bound sheet; a surrounding Reference with a
					// prefix replaces this Location later.
					cellNode.IsSub = oper != null && oper.Token.Text == "-";
					return cellNode;

				case "HRangeToken":
					var hRangeNode = new FormulaNode()
					{
						FullName = ExcelFormulaParser.Print(node),
						ShortName = ExcelFormulaParser.Print(node),
						Type = "HRange",
						Parent = parent,
						Depth = (parent?.Depth ?? 0) + 1,
						Location = new Location(this._workbookName, this._worksheetName, node.Token.Text),
						StartIndex = node.Span.Location.Position,
						Length = node.Span.Length
					};
					return hRangeNode;

				case "VRangeToken":
					var vRangeNode = new FormulaNode()
					{
						FullName = ExcelFormulaParser.Print(node),
						ShortName = ExcelFormulaParser.Print(node),
						Type = "VRange",
						Parent = parent,
						Depth = (parent?.Depth ?? 0) + 1,
						Location = new Location(this._workbookName, this._worksheetName, node.Token.Text),
						StartIndex = node.Span.Location.Position,
						Length = node.Span.Length
					};
					return vRangeNode;

				case "NameToken":
					var namedRangeNode = new FormulaNode()
					{
						ShortName = node.Token.Text,
						Type = "NamedRangeLink",
						Depth = (parent?.Depth ?? 0) + 1,
						Location = new Location(this._workbookName, this._worksheetName, node.Token.Text),
						StartIndex = node.Span.Location.Position,
						Length = node.Span.Length
					};
					// A named range gets one synthetic child showing its resolved address; it
					// shares the parent's Location object and has a zero span, so it maps to no
					// formula text.
					namedRangeNode.Children.Add(new FormulaNode()
					{
						ShortName = namedRangeNode.Location.ToString(),
						Type = "NamedRangeLinkAddress",
						Depth = (parent?.Depth ?? 0) + 2,
						Parent = namedRangeNode,
						Location = namedRangeNode.Location,
						StartIndex = 0,
						Length = 0
					});
					return namedRangeNode;

				case "RefError":
					return new FormulaNode()
					{
						ShortName = ExcelFormulaParser.Print(node),
						FullName = ExcelFormulaParser.Print(node),
						Type = "RefError",
						Depth = (parent?.Depth ?? 0) + 1,
						StartIndex = node.Span.Location.Position,
						Length = node.Span.Length
					};

				case "EmptyArgument":
					// An empty argument, as in IF(A1,,B1), becomes a constant with result 0 and a
					// fixed placeholder label.
					return new FormulaNode()
					{
						ShortName = "<пропущено>",
						Type = "Constant",
						Depth = (parent?.Depth ?? 0) + 1,
						Result = 0,
						StartIndex = node.Span.Location.Position,
						Length = node.Span.Length
					};

				case "StructuredReference":
					string srTableName = null;
					var srColumns = new List<string>();
					var srSpecifiers = new List<string>();

					// The table name comes from the qualifier; a reference with no qualifier
					// leaves SRTableName null.
					var qualifierNode = node.ChildNodes.FirstOrDefault(c => c.Term.Name == "StructuredReferenceQualifier");
					if (qualifierNode != null && qualifierNode.ChildNodes.Count > 0)
					{
						srTableName = qualifierNode.ChildNodes[0].Token.Text;
					}

					var srExpressionNode = node.ChildNodes.FirstOrDefault(c => c.Term.Name == "StructuredReferenceExpression");
					if (srExpressionNode != null)
					{
						// Columns and specifiers are gathered in source order; the fallbacks cover
						// grammar shapes where the token is not wrapped in the usual node.
						foreach (var specifierNode in srExpressionNode.ChildNodes)
						{
							if (specifierNode.Term.Name == "StructuredReferenceColumn")
							{
								// Column reference like tbl[Column1]
								// AST: StructuredReferenceColumn → SRColumnToken (just the column name)
								var columnToken = specifierNode.ChildNodes
									.FirstOrDefault(c => c.Term.Name == "SRColumnToken");

								if (columnToken != null)
								{
									srColumns.Add(columnToken.Token.Text);
								}
								else if (specifierNode.ChildNodes.Count > 0)
								{
									// Fallback: take first token text
									srColumns.Add(specifierNode.ChildNodes[0].Token.Text);
								}
							}
							else if (specifierNode.Term.Name == "StructuredReferenceSpecifier")
							{
								var specifierToken = specifierNode.ChildNodes
									.FirstOrDefault(c => c.Term.Name == "SRSpecifierToken");

								if (specifierToken != null)
								{
									srSpecifiers.Add(specifierToken.Token.Text);
								}
								else if (specifierNode.ChildNodes.Any(c => c.Token?.Text == "@"))
								{
									srSpecifiers.Add("@");
								}
								else if (specifierNode.ChildNodes.Count > 0)
								{
									srSpecifiers.Add(specifierNode.ChildNodes[0].Token.Text);
								}
							}
							else if (specifierNode.Term.Name == "SRSpecifierToken")
							{
								srSpecifiers.Add(specifierNode.Token.Text);
							}
							else if (ExcelFormulaParser.Print(specifierNode).Trim() == "@")
							{
								// Direct @ token in expression (no specifier wrapper)
								srSpecifiers.Add("@");
							}
							else if (specifierNode.Term.Name == "SRColumnToken")
							{
								// Direct column token in expression (no wrapper)
								srColumns.Add(specifierNode.Token.Text);
							}
						}
					}

					var srNode = new FormulaNode()
					{
						ShortName = ExcelFormulaParser.Print(node),
						FullName = ExcelFormulaParser.Print(node),
						Type = "StructuredReference",
						Depth = (parent?.Depth ?? 0) + 1,
						Parent = parent,
						StartIndex = node.Span.Location.Position,
						Length = node.Span.Length,
						Location = new Location(this._workbookName, this._worksheetName, ExcelFormulaParser.Print(node)),
						SRTableName = srTableName,
						SRColumns = srColumns.ToArray(),
						SRSpecifiers = srSpecifiers.ToArray()
					};
					return srNode;

				case "StructuredReferenceColumn":
				case "StructuredReferenceExpression":
				case "StructuredReferenceQualifier":
				// These parts are read inside the StructuredReference branch; returning null keeps
				// them from reaching the default throw.
				case "StructuredReferenceSpecifier":
					// These are children of StructuredReference, handled above
					return null;

				default:
					// Any other grammar term raises, so unhandled terms surface as exceptions
					// instead of silently losing part of the formula.
					throw new ApplicationException("Unknown term " + node.Term.Name);
			}
		}

		/// <summary>
		/// Reads the prefix children of node.ChildNodes[0] and tests the known shapes in order; the
		/// first match builds the Location, and an unmatched shape throws.
		/// </summary>
		private static Location GetLocationWithSheetName(ParseTreeNode node, string cellsLink, string workbookName)
		{
			// connection with simple sheet name (i.e. just one worksheet name)
			if (node.ChildNodes[0].ChildNodes[0].Term.Name == "SheetNameToken")
			{
				var worksheetName = node.ChildNodes[0].ChildNodes[0].Token.Text;
				// The token includes the trailing "!", so Sheet2! becomes Sheet2.
				worksheetName = worksheetName.Remove(worksheetName.Length - 1);
				return new Location(workbookName, worksheetName, cellsLink);
			}

			if (node.ChildNodes[0].ChildNodes[0].Term.Name == "RefErrorToken") //A formula containing "#REF!" cannot be recognized
			{
				return null;
			}

			// connection with quoted sheet name
			if (node.ChildNodes[0].ChildNodes[1].Term.Name == "SheetNameQuotedToken")
			{
				var worksheetName = node.ChildNodes[0].ChildNodes[1].Token.Text;
				// 2 stands for the closing quote and the exclamation mark at the end of the worksheet name
				worksheetName = worksheetName.Remove(worksheetName.Length - 2);
				return new Location(workbookName, worksheetName, cellsLink);
			}

			// connection with sheet name inside different workbook
			if (node.ChildNodes[0].ChildNodes.Count == 3 && node.ChildNodes[0].ChildNodes[1].Term.Name == "File" && node.ChildNodes[0].ChildNodes[2].Term.Name == "SheetNameQuotedToken")
			{
				var fileNode = node.ChildNodes[0].ChildNodes[1];
				var fileFolderPath = string.Empty;
				var fileName = string.Empty;
				// A file node with one child holds only the bracketed file name; with two children
				// the first is the folder path.
				if (fileNode.ChildNodes.Count == 1)
				{
					fileName = fileNode.ChildNodes[0].Token.Text.TrimStart('[').TrimEnd(']');
				}
				else
				{
					fileFolderPath = fileNode.ChildNodes[0].Token.Text;
					fileName = fileNode.ChildNodes[1].Token.Text.TrimStart('[').TrimEnd(']');
				}
				var worksheetName = node.ChildNodes[0].ChildNodes[2].Token.Text;
				// The trailing "!" is removed first and then the closing quote, so the order of
				// the two trims matters.
				worksheetName = worksheetName.TrimEnd('!').TrimEnd('\'');
				return new Location(fileFolderPath, fileName, worksheetName, cellsLink);
			}

			// connection with sheet name inside different (unsaved) workbook
			if (node.ChildNodes[0].ChildNodes.Count == 3 && node.ChildNodes[0].ChildNodes[1].Term.Name == "File")
			{
				var fileNode = node.ChildNodes[0].ChildNodes[1];
				var fileFolderPath = fileNode.ChildNodes[0].Token.Text;
				var fileName = fileNode.ChildNodes[1].Token.Text.TrimStart('[').TrimEnd(']');
				var worksheetName = node.ChildNodes[0].ChildNodes[2].Token.Text;
				worksheetName = worksheetName.TrimEnd('!').TrimEnd('\'');
				return new Location(fileFolderPath, fileName, worksheetName, cellsLink);
			}

			// connection to external file (without worksheet name)
			if (node.ChildNodes[0].ChildNodes.Count == 2 && node.ChildNodes[0].ChildNodes[0].Term.Name == "File")
			{
				var fileNode = node.ChildNodes[0].ChildNodes[0];
				var fileFolderPath = string.Empty;
				var filename = fileNode.ChildNodes[0].Token.Text.TrimStart('[').TrimEnd(']');
				var worksheetName = node.ChildNodes[0].ChildNodes[1].Token.Text;
				worksheetName = worksheetName.TrimEnd('!').TrimEnd('\'');
				return new Location(fileFolderPath, filename, worksheetName, cellsLink);
			}

			throw new ApplicationException("Unknown type of reference");
		}

		private static List<Worksheet> ProcessingMultipleSheetObj(ParseTreeNode node)
		{
			// The trailing "!" and quote are stripped and doubled apostrophes restored to single
			// ones, so Jan:Mar! splits into start Jan and end Mar.
			var strings = ExcelFormulaParser.Print(node).TrimEnd('!').TrimEnd('\'').Replace("''", "'").Split(':');
			var startWorksheetName = strings[0];
			var endWorksheetName = strings[1];

			var worksheets = new List<Worksheet>();

			Worksheet startWorksheet = null;
			Worksheet endWorksheet = null;

			// Sheets are looked up by exact name in the active workbook, not in the workbook bound
			// to this parser.
			foreach (Worksheet sheet in CalculationManager.ExApp.ActiveWorkbook.Worksheets)
			{
				if (sheet.Name == startWorksheetName)
					startWorksheet = sheet;

				if (sheet.Name == endWorksheetName)
					endWorksheet = sheet;
			}

			// If either name is not found the list is empty, and the MultipleSheets node ends up
			// with no children.
			if (startWorksheet == null || endWorksheet == null)
				return worksheets;

			var startIndex = startWorksheet.Index;
			var endIndex = endWorksheet.Index;

			var direction = startIndex < endIndex ? 1 : -1;

			// The walk is inclusive in either direction: start index 4 and end index 2 visit 4, 3
			// and 2.
			for (int i = startIndex; i != endIndex + direction; i += direction)
			{
				if (CalculationManager.ExApp.ActiveWorkbook.Sheets[i] is Worksheet sheet) // Index - место среди всех листов книги, с листами диаграмм
					worksheets.Add(sheet);
			}

			return worksheets;
		}

		/// <summary>
		/// Maps operator text to its precedence class; the space is the intersection operator, and
		/// any other text throws.
		/// </summary>
		private static OperationPrecedence GetOperationPrecedence(string value) => value switch
		{
			" " or "," or ":" => OperationPrecedence.ReferenceOperators,
			"%" => OperationPrecedence.Percent,
			"^" => OperationPrecedence.Exponentiation,
			"*" or "/" => OperationPrecedence.MultiplicationAndDivision,
			"+" or "-" => OperationPrecedence.AdditionAndSubtraction,
			"&" => OperationPrecedence.Concatenation,
			"<=" or "<>" or ">=" or "<" or "=" or ">" => OperationPrecedence.Comparison,
			_ => throw new ApplicationException("Unknown operator " + value),
		};

		/// <summary>
		/// Flattens a chain of operators that share one precedence into a flat list of operands,
		/// each carrying the operator that preceded it as oper.
		/// </summary>
		private IEnumerable<FormulaNode> GetAllChildrenWithSameSign(
			OperationPrecedence operatorPrecendence,
			ParseTreeNode node,
			FormulaNode parentNode,
			ParseTreeNode oper = null)
		{
			if (ExcelFormulaParser.IsParentheses(node))
			{
				// we can safely ignore the parentheses
				var parenthesisInnerList = node.ChildNodes
					.Select(x => this.ParseInternal(x, parentNode, oper))
					.Where(x => x != null)
					.Select(x => x);

				var innerResult = parenthesisInnerList.ToList();

				if (parenthesisInnerList.Any())
				{
					var parenthesisNode = parenthesisInnerList.FirstOrDefault();
					var formulaInnerList = ExcelFormulaParser.Print(node);

					// Parentheses are written into the names only when the inner node's name is
					// exactly the text inside them.
					if (formulaInnerList.StartsWith("(") & formulaInnerList.EndsWith(")") && formulaInnerList.Substring(1, formulaInnerList.Length - 2) == parenthesisNode.ShortName)
					{
						parenthesisNode.ShortName = formulaInnerList;
						parenthesisNode.FullName = formulaInnerList;

						if (oper != null && oper.Token.Text == "-")
						{
							parenthesisNode.ShortName = oper.Token.Text + parenthesisNode.ShortName;
							parenthesisNode.FullName = parenthesisNode.ShortName;
						}
					}
					// The node that received the parenthesised names came from a separate
					// enumeration, so it must be put into the materialized list explicitly or the
					// renaming would be lost.
					innerResult[0] = parenthesisNode;
				}

				return innerResult;
			}

			// Ranges and intersections are excluded so they stay single nodes built by
			// ParseInternal.
			if (ExcelFormulaParser.IsBinaryOperation(node)
				&& !ExcelFormulaParser.IsRange(node)
				&& !ExcelFormulaParser.IsIntersection(node)
				&& GetOperationPrecedence(ExcelFormulaParser.GetFunction(node)) == operatorPrecendence)
			{
				// The left operand keeps the incoming oper context empty and the right one gets
				// this operator; with A1-B1 as the left operand, A1-B1+C1 yields A1, B1 with "-"
				// and C1 with "+".
				return this.GetAllChildrenWithSameSign(
						operatorPrecendence,
						node.ChildNodes[0],
						parentNode)
					.Concat(this.GetAllChildrenWithSameSign(
						operatorPrecendence,
						node.ChildNodes[2],
						parentNode,
						node.ChildNodes[1]));
			}

			if (node.Term.Name == "Formula")
			{
				// Formula wrappers are looked through while the oper is kept.
				return this.GetAllChildrenWithSameSign(
					operatorPrecendence,
					node.ChildNodes[0],
					parentNode,
					oper);
			}

			// An operand of a different precedence, such as B1*C1 inside A1+B1*C1, becomes one
			// child built by ParseInternal, which receives oper so a minus still applies.
			return new[] { this.ParseInternal(node, parentNode, oper) };
		}


	}
}
