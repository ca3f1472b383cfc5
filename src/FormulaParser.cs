/*
 * Converts a formula to JSON by parsing it against the active workbook and sheet, and converts
 * JSON back into a FormulaNode tree.
 */
using BrateLin.Entities;
using Newtonsoft.Json;

namespace BrateLin
{
	/// <summary>
	/// Формула в JSON-представление дерева FormulaNode и обратно
	/// </summary>
	public static class FormulaParser
	{
		public static string StringToJsonNotation(string formula)
		{
			var app = Managers.CalculationManager.ExApp;
			Microsoft.Office.Interop.Excel.Worksheet sheet = app.ActiveSheet;
			return new Parser(app.ActiveWorkbook.Name, sheet.Name).Parse(formula)?.ToJson();
		}
	}

	public static class JsonHelper
	{
		public static FormulaNode StringToNode(string json)
		{
			// Null or empty JSON gives null without calling the deserializer.
			return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<FormulaNode>(json, FormulaNode.JsonSettings);
		}
	}
}
