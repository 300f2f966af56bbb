/*
 * Splits a cell's text into runs of consecutive characters that share the same formatting, reading
 * each character's font through Excel interop. The reader asks Excel for one character at a time,
 * gathers ten formatting attributes, and either extends the current run or starts a new one. Font
 * color names come from the injected color reader. The COM objects for each character are released
 * before moving to the next.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using WpfApp1.Features.Colors;

namespace WpfApp1.Features.Tables
{
    public class ExcelCharacterRunReader
    {
        private readonly ExcelColorReader colorReader;

        public ExcelCharacterRunReader(ExcelColorReader colorReader)
        {
            this.colorReader = colorReader;
        }

        /// <summary>
        /// Positions run from 1 to text.Length, so text is expected to match the cell's content;
        /// empty text returns an empty list. For example, "ab" with both letters bold gives one run
        /// "ab", while plain "a" followed by bold "B" gives two runs.
        /// </summary>
        public List<CharacterRun> GetCharacterRuns(Microsoft.Office.Interop.Excel.Range cell, string text)
        {
            var result = new List<CharacterRun>();
            CharacterRun current = null;

            for (int i = 1; i <= text.Length; i++)
            {
                // These are declared outside the try so the finally block can release them.
                Characters ch = null;
                Microsoft.Office.Interop.Excel.Font f = null;

                try
                {
                    // Excel character positions are 1-based, and length 1 selects a single
                    // character.
                    ch = cell.Characters[i, 1];
                    f = ch.Font;

                    bool bold = false;
                    bool italic = false;
                    bool superscript = false;
                    bool subscript = false;
                    bool underline = false;
                    bool strikethrough = false;

                    // Each attribute is read on its own, so a failed read or conversion leaves
                    // only that flag at false.
                    try { bold = Convert.ToBoolean(f.Bold); } catch { }
                    try { italic = Convert.ToBoolean(f.Italic); } catch { }
                    try { superscript = Convert.ToBoolean(f.Superscript); } catch { }
                    try { subscript = Convert.ToBoolean(f.Subscript); } catch { }
                    // Any underline value other than -4142 counts as underlined.
                    try { underline = Convert.ToInt32(f.Underline) != -4142; } catch { }
                    try { strikethrough = Convert.ToBoolean(f.Strikethrough); } catch { }

                    string fillColorName = "Black";

                    try
                    {
                        // If the color lookup throws, the run falls back to "Black".
                        fillColorName = colorReader.GetFontColorName(f);
                    }
                    catch
                    {
                        fillColorName = "Black";
                    }

                    string fontName = "";
                    try { fontName = (f.Name ?? "").ToString(); } catch { fontName = ""; }

                    double fontSize = 0;
                    try { fontSize = Convert.ToDouble(f.Size); } catch { fontSize = 0; }

                    // The character comes from the passed string, shifted to a 0-based index, not
                    // from Excel.
                    string chr = text[i - 1].ToString();

                    // All ten attributes must match to extend the run, and font size uses exact
                    // double equality.
                    if (current != null &&
                        current.Bold == bold &&
                        current.Italic == italic &&
                        current.Superscript == superscript &&
                        current.Subscript == subscript &&
                        current.FontName == fontName &&
                        current.FontSize == fontSize &&
                        current.Underline == underline &&
                        current.StrikeThrough == strikethrough &&
                        current.FillColorName == fillColorName)
                    {
                        current.Text += chr;
                    }
                    else
                    {
                        current = new CharacterRun()
                        {
                            Text = chr,
                            Bold = bold,
                            Italic = italic,
                            Superscript = superscript,
                            Subscript = subscript,
                            FontName = fontName,
                            FontSize = fontSize,
                            FillColorName = fillColorName,
                            Underline = underline,
                            StrikeThrough = strikethrough
                        };

                        // The list holds the same object as current, so later appends update this
                        // entry.
                        result.Add(current);
                    }
                }
                finally
                {
                    // This runs on every iteration, even when an exception propagates. The font is
                    // released before its characters object.
                    if (f != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(f);
                    if (ch != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(ch);
                }
            }

            return result;
        }
    }
}
