/*
 * Draws a full-screen, keyboard-driven list in the console and blocks until the user confirms an
 * entry with Enter or cancels with Escape. Empty strings are unselectable spacer rows, while a
 * leading ':' is hidden on screen but leaves the entry selectable. The cursor is hidden while the
 * menu runs and restored on both exits. The result counts only non-empty entries, so callers that
 * insert blank spacers must index with that in mind.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalsavo.FirmwareUpgrade;

internal static class ConsoleMenu
{
    /// <summary>
    /// Returned on Escape; callers compare against it before indexing their own lists.
    /// </summary>
    public static readonly int CancelIndex = -1;

    public static int Show(string title, IReadOnlyList<string> options, int prefixLength = 0)
    {
        // Positions of the non-empty options, used to reject an all-empty list and to turn the
        // final raw index into the returned rank.
        var selectableOptionIndices = options
            .Select((option, index) => new { option, index })
            .Where(x => !string.IsNullOrEmpty(x.option))
            .Select(x => x.index)
            .ToList();

        if (selectableOptionIndices.Count == 0)
        {
            throw new ArgumentException("There must be at least one non-empty option available.", nameof(options));
        }

        int selectedIndex = selectableOptionIndices[0];

        Console.CursorVisible = false;

        ConsoleKey key;
        // The last typed letter or digit and the index it last matched; together they let repeated
        // presses of one key cycle through matches.
        char? lastKeyPressed = null;
        int lastKeyPressedIndex = -1;

        do
        {
            // Draw the menu with highlighted selection
            Console.Clear();

            int maxVisibleOptions = Console.WindowHeight - 4; // Calculate how many option lines can fit
            // Keeps the selection near the middle of the window: with a 24-row window 20 option
            // rows fit, and selecting index 30 shows options 20 to 39.
            int firstVisibleOptionIndex = Math.Max(0, selectedIndex - maxVisibleOptions / 2);
            int lastVisibleOptionIndex = Math.Min(firstVisibleOptionIndex + maxVisibleOptions, options.Count);

            Console.WriteLine(title);
            Console.WriteLine();

            for (int i = firstVisibleOptionIndex; i < lastVisibleOptionIndex; i++)
            {
                string option = options[i];

                // The ':' is stripped only for display; the stored option keeps it.
                if (option.Length > 0 && option[0] == ':')
                {
                    option = option[1..];
                }

                bool isSelectable = !string.IsNullOrEmpty(option);

                if (i == selectedIndex)
                {
                    // An option that is ':' alone renders empty here and so is drawn without the
                    // highlight.
                    if (isSelectable)
                    {
                        Console.BackgroundColor = ConsoleColor.Gray;
                        Console.ForegroundColor = ConsoleColor.Black;
                        Console.WriteLine("> " + option);
                        Console.ResetColor();
                    }
                    else
                    {
                        Console.WriteLine("  " + option);
                    }
                }
                else
                {
                    Console.WriteLine("  " + option);
                }
            }

            Console.WriteLine();

            var keyInfo = Console.ReadKey(true);
            key = keyInfo.Key;

            switch (key)
            {
                case ConsoleKey.UpArrow:
                    // Move selection up, wrapping around if necessary
                    do
                    {
                        // Adding options.Count before the modulo keeps the index non-negative, so
                        // moving up from 0 wraps to the last entry.
                        selectedIndex = (selectedIndex - 1 + options.Count) % options.Count;
                    }
                    while (string.IsNullOrEmpty(options[selectedIndex]));
                    break;

                case ConsoleKey.Escape:
                    // Escape restores the cursor and returns at once, whatever is selected.
                    Console.CursorVisible = true;
                    return CancelIndex;

                case ConsoleKey.DownArrow:
                    // Move selection down, wrapping around if necessary
                    do
                    {
                        selectedIndex = (selectedIndex + 1) % options.Count;
                    }
                    while (string.IsNullOrEmpty(options[selectedIndex]));
                    break;
                default:
                    // If a visible character/digit key is pressed,
                    // go to the option that starts with that character/digit
                    if (char.IsLetterOrDigit(keyInfo.KeyChar))
                    {
                        // Lower-casing makes the jump case-insensitive, and prefixLength skips a
                        // fixed tag such as FileBrowser's four-character markers.
                        char c = char.ToLower(keyInfo.KeyChar);

                        if (lastKeyPressed == c)
                        {
                            // Cycle amongst multiple options starting with the same character/digit
                            // by using the option right after the currently selected one, wrapping around if necessary
                            lastKeyPressedIndex = (lastKeyPressedIndex + 1) % options.Count;

                            // The search starts after the previous match for this key, not after
                            // arrow moves, and tries at most options.Count entries; with no match
                            // the selection stays put.
                            for (int i = 0; i < options.Count; i++)
                            {
                                string item = options[lastKeyPressedIndex][prefixLength..].Trim();

                                if (!string.IsNullOrEmpty(item) && char.ToLower(item[0]) == c)
                                {
                                    selectedIndex = lastKeyPressedIndex;
                                    break;
                                }

                                lastKeyPressedIndex = (lastKeyPressedIndex + 1) % options.Count;
                            }
                        }
                        else
                        {
                            // Jump to the first option starting with that character/digit
                            lastKeyPressed = c;
                            // With no match the index stays -1, so the next press of the same key
                            // starts searching at index 0.
                            lastKeyPressedIndex = -1;

                            for (int i = 0; i < options.Count; i++)
                            {
                                string item = options[i][prefixLength..].Trim();

                                if (!string.IsNullOrEmpty(item) && char.ToLower(item[0]) == c)
                                {
                                    selectedIndex = i;
                                    lastKeyPressedIndex = i;
                                    break;
                                }
                            }
                        }
                    }
                    break;
            }
        } while (key != ConsoleKey.Enter || string.IsNullOrEmpty(options[selectedIndex]));

        // Display the selected option
        Console.CursorVisible = true;
        // For ["Device", "", "Exit"], choosing Exit (index 2) returns 1.
        return selectableOptionIndices.IndexOf(selectedIndex);
    }
}
