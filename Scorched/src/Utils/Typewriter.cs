/*
 * Turns keyboard state into typed characters, at most one per call, with key repeat. Each call to
 * Update compares the keys down now with those seen on the previous call and reports the first
 * newly pressed key. Otherwise it re-reports that key while it stays held, first after
 * DelayInitialKeyboardRepeat and then every DelayKeyboardRepeat. The private static fields carry
 * this state between calls, so every caller shares one key history and repeat timer.
 * ConvertKeyToChar maps a key plus Shift and AltGr to a character, or to null.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework.Input;

using Scorched.Conf;

namespace Scorched.Utils {
    public static class Typewriter {
        /// <summary>
        /// Null means no repeat has been sent for currentKey yet, so the initial delay still
        /// applies.
        /// </summary>
        private static DateTime? lastSentReapeatCurrentKey = null;
        private static DateTime? currentKeyDownOn;
        private static Keys currentKey = Keys.None;
        /// <summary>
        /// Starts empty, so keys already held at the first call count as newly pressed.
        /// </summary>
        private static Keys[] lastKeysDown = new Keys[] { };

        private static Keys[] validKeys = new Keys[] {
            Keys.A, Keys.B, Keys.C, Keys.D, Keys.E,  Keys.F, Keys.G, Keys.H, Keys.I, Keys.J, Keys.K, Keys.L, Keys.M, Keys.N, Keys.O, Keys.P, Keys.Q, Keys.R, Keys.S, Keys.T, Keys.U, Keys.V, Keys.W, Keys.X, Keys.Y, Keys.Z,
            Keys.D0, Keys.D1, Keys.D2, Keys.D3, Keys.D4, Keys.D5, Keys.D6, Keys.D7, Keys.D8, Keys.D9,
            Keys.NumPad0, Keys.NumPad1, Keys.NumPad2, Keys.NumPad3, Keys.NumPad4, Keys.NumPad5, Keys.NumPad6, Keys.NumPad7, Keys.NumPad8, Keys.NumPad9, Keys.Add, Keys.Decimal, Keys.Divide, Keys.Multiply,
            Keys.OemBackslash, Keys.OemCloseBrackets, Keys.OemComma, Keys.OemMinus, Keys.OemOpenBrackets, Keys.OemPeriod, Keys.OemPipe, Keys.OemPlus, Keys.OemQuestion, Keys.OemQuotes, Keys.OemSemicolon, Keys.OemTilde, Keys.Space, Keys.Subtract, Keys.Back
        };

        public static char? Update() {

            Keys[] pressed = Scorched.KeyboardState.GetPressedKeys();
            // Only the first new key in pressed order is reported. lastKeysDown is then set to the
            // whole set, so any other key that went down in the same call counts as already held
            // and never produces a character.
            foreach (Keys key in pressed) {
                if (!lastKeysDown.Contains(key)) {
                    // Modifiers count too. Pressing Shift alone makes it currentKey, and its
                    // conversion returns null, so nothing is typed and the previous key stops
                    // repeating.
                    currentKey = key;
                    currentKeyDownOn = DateTime.Now;
                    lastSentReapeatCurrentKey = null;
                    lastKeysDown = pressed;
                    return ConvertKeyToChar(currentKey, Scorched.KeyboardState.IsKeyDown(Keys.LeftShift) || Scorched.KeyboardState.IsKeyDown(Keys.RightShift), Scorched.KeyboardState.IsKeyDown(Keys.RightAlt));
                }
            }

            // Repeat continues only while the most recent new key is held; releasing it ends
            // repeat even if other keys stay down.
            if (Scorched.KeyboardState.IsKeyDown(currentKey)) {
                // && binds tighter than ||, so this means: no repeat yet and the initial delay has
                // passed, or a repeat was sent and the interval has passed since it. For example,
                // with a 500 ms delay and a 50 ms interval, a key held 620 ms gives the press, a
                // repeat at about 500 ms, then roughly one every 50 ms. Each repeat lands on the
                // first call after its time.
                if (lastSentReapeatCurrentKey == null && DateTime.Now.Subtract(currentKeyDownOn.Value) >= Configuration.DelayInitialKeyboardRepeat ||
                    (lastSentReapeatCurrentKey != null && DateTime.Now.Subtract(lastSentReapeatCurrentKey.Value) >= Configuration.DelayKeyboardRepeat)) {
                    lastSentReapeatCurrentKey = DateTime.Now;
                    lastKeysDown = pressed;
                    return ConvertKeyToChar(currentKey, Scorched.KeyboardState.IsKeyDown(Keys.LeftShift) || Scorched.KeyboardState.IsKeyDown(Keys.RightShift), Scorched.KeyboardState.IsKeyDown(Keys.RightAlt));
                }
            }

            lastKeysDown = pressed;
            return null;
        }

        private static char? ConvertKeyToChar(Keys key, Boolean shift, Boolean altGr) {
            // Characters follow a layout with Å, Ä and Ö keys. Shift is tested before AltGr, so
            // Shift plus AltGr gives the shifted character. Number-pad and arithmetic keys ignore
            // both modifiers.
            switch (key) {
                case Keys.A:
                    return shift ? 'A' : 'a';

                case Keys.B:
                    return shift ? 'B' : 'b';

                case Keys.C:
                    return shift ? 'C' : 'c';

                case Keys.Multiply:
                    return '*';

                case Keys.Divide:
                    return '/';

                case Keys.Subtract:
                    return '-';

                case Keys.Add:
                    return '+';

                case Keys.D:
                    return shift ? 'D' : 'd';

                case Keys.E:
                    return shift ? 'E' : 'e';

                case Keys.F:
                    return shift ? 'F' : 'f';

                case Keys.G:
                    return shift ? 'G' : 'g';

                case Keys.H:
                    return shift ? 'H' : 'h';

                case Keys.I:
                    return shift ? 'I' : 'i';

                case Keys.J:
                    return shift ? 'J' : 'j';

                case Keys.K:
                    return shift ? 'K' : 'k';

                case Keys.L:
                    return shift ? 'L' : 'l';

                case Keys.M:
                    return shift ? 'M' : 'm';

                case Keys.N:
                    return shift ? 'N' : 'n';

                case Keys.O:
                    return shift ? 'O' : 'o';

                case Keys.P:
                    return shift ? 'P' : 'p';

                case Keys.Q:
                    return shift ? 'Q' : 'q';

                case Keys.R:
                    return shift ? 'R' : 'r';

                case Keys.S:
                    return shift ? 'S' : 's';

                case Keys.T:
                    return shift ? 'T' : 't';

                case Keys.U:
                    return shift ? 'U' : 'u';

                case Keys.V:
                    return shift ? 'V' : 'v';

                case Keys.W:
                    return shift ? 'W' : 'w';

                case Keys.X:
                    return shift ? 'X' : 'x';

                case Keys.Y:
                    return shift ? 'Y' : 'y';

                case Keys.Z:
                    return shift ? 'Z' : 'z';

                case Keys.D1:
                    return shift ? '!' : '1';

                case Keys.D2:
                    return shift ? '"' : (altGr ? '@' : '2');

                case Keys.D3:
                    return shift ? '#' : (altGr ? '£' : '3');

                case Keys.D4:
                    return shift ? '¤' : (altGr ? '$' : '4');

                case Keys.D5:
                    return shift ? '%' : '5';

                case Keys.D6:
                    return shift ? '&' : '6';

                case Keys.D7:
                    return shift ? '/' : (altGr ? '{' : '7');

                case Keys.D8:
                    return shift ? '(' : (altGr ? '[' : '8');

                case Keys.D9:
                    return shift ? ')' : (altGr ? ']' : '9');

                case Keys.D0:
                    return shift ? '?' : (altGr ? '}' : '0');

                case Keys.NumPad1:
                    return '1';

                case Keys.NumPad2:
                    return '2';

                case Keys.NumPad3:
                    return '3';

                case Keys.NumPad4:
                    return '4';

                case Keys.NumPad5:
                    return '5';

                case Keys.NumPad6:
                    return '6';

                case Keys.NumPad7:
                    return '7';

                case Keys.NumPad8:
                    return '8';

                case Keys.NumPad9:
                    return '9';

                case Keys.NumPad0:
                    return '0';

                case Keys.Space:
                    return ' ';

                case Keys.OemPlus:
                    return shift ? '?' : (altGr ? '\\' : '+');

                case Keys.OemComma:
                    return shift ? ';' : ',';

                case Keys.OemPeriod:
                    return shift ? ':' : '.';

                case Keys.OemMinus:
                    return shift ? '_' : '-';

                case Keys.Decimal:
                    return ',';

                case Keys.OemQuotes:
                    return shift ? 'Ä' : 'ä';

                case Keys.OemBackslash:
                    return shift ? '>' : (altGr ? '|' : '<');

                case Keys.OemCloseBrackets:
                    return shift ? 'Å' : 'å';

                case Keys.OemTilde:
                    return shift ? 'Ö' : 'ö';

                // Enter, Backspace and Escape return the control characters '\n', '\b' and '\0'
                // for the caller to act on rather than printable text.
                case Keys.Enter:
                    return '\n';

                case Keys.Back:
                    return '\b';

                case Keys.Escape:
                    return '\0';

                default:
                    break;
            }

            // Any other key, including a modifier, gives null, the same value Update returns when
            // nothing was typed.
            return null;
        }

    }
}
