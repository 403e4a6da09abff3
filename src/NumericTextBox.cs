/*
 * A TextBox that asks for the numeric on-screen keyboard and, after every change, drops the final
 * character when Char.IsNumber rejects it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace Craigslist
{
    public class NumericTextBox : TextBox
    {
        public NumericTextBox()
            : base()
        {
            this.TextChanged += new TextChangedEventHandler(NumericTextBox_TextChanged);
            this.InputScope = new InputScope
            {
                Names = { new InputScopeName{ NameValue = InputScopeNameValue.Number } }
            };
        }

        void NumericTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.Text.Length > 0)
            {
                var x = this.Text.Length - 1;
                var c = this.Text[x];

                // Only the last character is tested: "12a" becomes "12" with the caret at 2.
                // Assigning Text raises TextChanged again, so further trailing non-digits are
                // removed one at a time.
                if (!Char.IsNumber(c))
                {
                    this.Text = this.Text.Remove(x);
                    this.SelectionStart = x;
                }
            }
        }
    }
}
