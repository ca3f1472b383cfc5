using System;
using System.Collections.Generic;
using System.Drawing;

namespace BrateLin.Support
{
    /// <summary>
    /// Merges cells into rectangles row by row. includeFunction returns true to include a cell and
    /// false to exclude it. It returns null for a gap cell, which starts a rectangle only in the
    /// first column but lets a rectangle above continue across it.
    /// </summary>
    public static class AreaScanner
    {
        /// <summary>
        /// stopRequested gets the zero-based row offset; stopping still flushes every open
        /// rectangle through addAction.
        /// </summary>
        public static void Process(
            Rectangle area,
            Func<Point, bool?> includeFunction,
            Func<Point, Point, bool> extendFunction,
            Action<Rectangle> addAction,
            Func<int, bool> stopRequested = null)
        {
            // The key keeps its start row and grows each row. The value is the last row that
            // really matched, which can lag the key's height after gap rows.
            Dictionary<Rectangle, int> prev = new Dictionary<Rectangle, int>(); // прямоугольники текущей и предыдущей линии (словарь - ключ: полный основной прямоугольник, значение: линия основного прямоугольника)
            List<(Rectangle, int)> toRemove = new List<(Rectangle, int)>(); // на удаление после продолжения
            HashSet<Rectangle> currRect = new HashSet<Rectangle>(); // прямоугольники на текущей линии
            HashSet<Rectangle> currLine = new HashSet<Rectangle>(); // отдельные линии

            for (int j = area.Y; j < area.Bottom; j++)
            {
                if (stopRequested?.Invoke(j - area.Y) == true)
                {
                    break;
                }

                int? lineStart = null; // начало отдельной линии (текущей)
                int? rectStart = null; // начало прямоугольника (текущей)
                Rectangle rect = Rectangle.Empty; // прямоугольник на линии

                for (int i = area.X; i < area.Right; i++)
                {
                    Point curr = new Point(i, j);
                    bool? includeRez = includeFunction(curr);
                    // Only an excluded cell breaks the run, so gap cells are absorbed here and
                    // trimmed off later.
                    if (includeRez
                        != false
                        && !rect.IsEmpty
                        && extendFunction(rect.Location, curr)) // если ячейка не исключена и прямоугольник на этой линии был обнаружен, и если ячейка находится в диапазоне (по строке)
                    {
                        rect.Width++;
                    }
                    else
                    {
                        if (!rect.IsEmpty && rectStart.HasValue)
                        {
                            if (rect.Right - 1 > rectStart.Value)
                            {
                                // Drops trailing gap cells. For a run over 3..7 where 6 and 7 are
                                // gaps, rectStart is 5, so the width becomes 5-3+1 = 3.
                                rect.Width = rectStart.Value - rect.X + 1; // обрезка по конечной ячейке (последняя ячейка п/п лежит в продолжении строки прямоугольника выше)
                            }

                            currRect.Add(rect);
                        }

                        rect = includeRez == true || (!includeRez.HasValue && i == area.X) ? new Rectangle(curr, new Size(1, 1)) : Rectangle.Empty;
                    }

                    // линия
                    if (includeRez.HasValue)
                    {
                        if (lineStart.HasValue)
                        {
                            currLine.Add(new Rectangle(lineStart.Value, j, i - lineStart.Value, 1));
                            lineStart = null;
                        }

                        // rectStart is the last non-gap column seen so far in this row.
                        rectStart = i;
                    }
                    else if (!lineStart.HasValue)
                    {
                        lineStart = i;
                    }
                }

                // A row made only of gap cells skips matching, so open rectangles pass through it
                // unchanged.
                if (rectStart.HasValue) // если есть конечная ячейка - обработать прямоугольники с линии
                {
                    if (!rect.IsEmpty)
                    {
                        // A run starting at the first column keeps its full width here.
                        if (rectStart.HasValue && rect.X > area.X)
                        {
                            rect.Width = rectStart.Value - rect.X + 1;
                        }

                        currRect.Add(rect);
                    }
                    if (lineStart.HasValue)
                    {
                        currLine.Add(new Rectangle(lineStart.Value, j, area.Right - lineStart.Value, 1));
                    }

                    toRemove.Clear();

                    foreach (KeyValuePair<Rectangle, int> p in prev)
                    {
                        Rectangle fullRect = p.Key;
                        int line = p.Value;
                        // Continuing needs an exact X and width match on this row, or a gap run
                        // covering that span.
                        Rectangle currCheck = new Rectangle(fullRect.X, j, fullRect.Width, 1); // пересечение (ячейка с прошлой линии)
                        bool currRectNeigbour = currRect.Contains(currCheck);
                        bool currLineNeigbour = false;

                        if (!currRectNeigbour)
                        {
                            foreach (Rectangle lin in currLine)
                            {
                                if (lin.Contains(currCheck))
                                {
                                    currLineNeigbour = true;
                                    break;
                                }
                            }
                        }
                        if ((currRectNeigbour || currLineNeigbour) && extendFunction(fullRect.Location, new Point(fullRect.X, j))) // пересечение с прямоугольником и их локация в диапазоне (по ячейке)
                        {
                            // A gap match keeps the old last row, so gap rows never add to the
                            // final height.
                            toRemove.Add((fullRect, currRectNeigbour ? j : line)); // в список на удаление
                            if (currRectNeigbour)
                            {
                                // Removed so the matched run is not also opened as a new
                                // rectangle.
                                currRect.Remove(currCheck);
                            }   // этот прямоугольник добавлять не надо - продолжается на следующей линии
                        }
                    }

                    foreach ((Rectangle, int) t in toRemove)
                    {
                        Rectangle rem = t.Item1;
                        _ = prev.Remove(rem);
                    }

                    foreach (KeyValuePair<Rectangle, int> p in prev) // добавить незатронутые прямоугольники
                    {
                        Rectangle fullRect = p.Key;
                        int line = p.Value;
                        // The height stops at the last matched row. Start row 5 with last match 7
                        // gives height 3.
                        addAction(new Rectangle(fullRect.X, fullRect.Y, fullRect.Width, line - fullRect.Y + 1));
                    }

                    prev.Clear();
                    foreach ((Rectangle, int) item in toRemove)
                    {
                        Rectangle fullRect = item.Item1;
                        int line = item.Item2;
                        // Start 5, last match 7, continued into row 8 through a gap gives key
                        // height 4 and stored value 7.
                        prev[new Rectangle(fullRect.X, fullRect.Y, fullRect.Width, j - fullRect.Y + 1)] = line;
                    }
                    foreach (Rectangle rect2 in currRect)
                    {
                        prev[rect2] = j;
                    }

                    currRect.Clear();
                    currLine.Clear();
                }
            }

            // добавить последние в список (тк закончен цикл и они не были добавлены), но у которых текущая линия была в эту сторону
            foreach (KeyValuePair<Rectangle, int> item in prev)
            {
                Rectangle fullRect = item.Key;
                int line = item.Value;
                addAction(new Rectangle(fullRect.X, fullRect.Y, fullRect.Width, line - fullRect.Y + 1));
            }
        }
    }
}
