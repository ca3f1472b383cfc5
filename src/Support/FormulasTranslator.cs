/*
 * Translates formula text and parsed formula trees from English words to Russian, using a
 * tab-separated word map read once from an embedded resource. TranslateTree walks the tree
 * depth-first. For each node it first shifts StartIndex and Length by the length changes of nodes
 * translated earlier, then replaces ShortName and turns boolean results into Russian words. The
 * running shift lives in one static field that is reset at the root, so only one tree may be
 * translated at a time.
 */
using BrateLin.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;


namespace BrateLin.Support
{
    public static class FormulasTranslator
    {

        // Словарь для перевода функции и ссылок с анилгийского на русский
        private static readonly Dictionary<string, string> TranslationDict;
        // Слово вне строковой константы (константа в кавычках попадает в совпадение целиком и не переводится)
        private static readonly Regex WordRegex = new Regex(@"""[^""]*""|\b(\w+)\b", RegexOptions.Compiled);

        // дельта на которую было сдвинуто начало иззакрывающей кавычки от константной строки
        // дельта счетчикается только для строковых констант
        private static int indexDeviation = 0;


        /// <summary>
        /// If the resource is missing, the map stays empty and every translation returns its input
        /// unchanged.
        /// </summary>
        static FormulasTranslator()
        {
            TranslationDict = new Dictionary<string, string>(500);

            // Добавили ресурс с dll
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(@"BrateLin.Resources.FunctionsMapping.txt"))
            {   if (stream == null)
                    return;

                using (StreamReader reader = new StreamReader(stream))
                {
                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        if (line == null)
                        {
                            break;
                        }
  
                        // Only lines with exactly one tab are used. A later line with the same
                        // English word replaces the earlier one.
                        var parts = line.Split('\t');
  
                        if (parts.Length == 2)
                        {
                            TranslationDict[parts[0]] = parts[1];
                        }
                    }
                }
            }
        }

        public static void TranslateTree(FormulaNode node)
        {
            // Must run before ShortName is replaced below, because it measures the shift by
            // comparing the untranslated ShortName with its translation.
            UpdateStartIndexAndLegth(node);

            // Nodes of other types keep their ShortName, though their position is still adjusted.
            if (node.Type == "Expression" || node.Type == "WorkSheetLink" || node.Type == "Function" ||
                node.Type == "CellLink" || node.Type == "ConditionalExpression" || node.Type == "Constant")
            {
                node.ShortName = TranslateToRussian(node.ShortName);
            }

            if (node.Result is bool resultBool)
            {
                node.Result = resultBool ? "ИСТИНА" : "ЛОЖЬ";
            }
            else if (node.Result is string resultString)
            {
                // Only the exact upper-case strings TRUE and FALSE are converted.
                if (resultString == "TRUE" || resultString == "FALSE")
                {
                    node.Result = resultString == "TRUE" ? "ИСТИНА" : "ЛОЖЬ";
                }
            }


            // Children are visited after their parent in list order, and any shift they add
            // carries over to every node visited later.
            foreach (FormulaNode childNode in node.Children)
            {
                TranslateTree(childNode);
            }
        }

        public static string TranslateToRussian(string text)
        {
            // A quoted string matches as a whole with group 1 unmatched, so its contents are never
            // translated. Lookups are case-sensitive.
            return WordRegex.Replace(text, match =>
                match.Groups[1].Success && TranslationDict.TryGetValue(match.Value, out string translated) ? translated : match.Value);
        }


        public static string TranslateMainFormulaToRussian(string text, int languageId)
        {
            // Only id 1033 is translated; every other id returns the text unchanged.
            switch (languageId)
            {
                case 1033:
                    return TranslateToRussian(text);
                case 1049:
                    return text;
                case 1031:
                    return text;
                case 1036:
                    return text;
                default:
                    return text;
            }
        }


        private static void UpdateStartIndexAndLegth(FormulaNode node)
        {                        
            string nodeText = "";
            // The root resets the shared shift and takes the translated length of the whole
            // formula.
            if (node.Depth == 0 && (node.RootFormulaText != null))
            {
                indexDeviation = 0;
                nodeText = TranslateToRussian(node.RootFormulaText);
                node.Length = nodeText.Length;
            }
            else if (node.FullName != null)
            {
                // The shift is skipped if it would make the index negative. E.g. StartIndex 2 with
                // shift -5 stays 2, while StartIndex 7 with shift -5 becomes 2.
                node.StartIndex += (node.StartIndex + indexDeviation) < 0 ? 0 : indexDeviation;
                nodeText = TranslateToRussian(node.ShortName);

                // A 3-character word translated to 5 characters adds 2 to the shift for later
                // nodes. Expression and ConditionalExpression nodes don't add theirs.
                if ((node.Type != "Expression") && (node.Type != "ConditionalExpression") && (nodeText.Length!= node.ShortName.Length))
                {
                    indexDeviation += (nodeText.Length - node.ShortName.Length);
                }

                nodeText = TranslateToRussian(node.FullName);
                // Length changes by the same amount as the FullName text does when translated.
                node.Length += (nodeText.Length - node.FullName.Length);
            }
            else
            {
                node.StartIndex += (node.StartIndex + indexDeviation) < 0 ? 0 : indexDeviation;
                nodeText = TranslateToRussian(node.ShortName);
                // Length is replaced only when the translated text differs in length; otherwise
                // the existing Length stays.
                if (nodeText.Length != node.ShortName.Length)
                {
                    indexDeviation += (nodeText.Length - node.ShortName.Length);
                    node.Length = nodeText.Length;
                }
            }

        }       
    }
}
