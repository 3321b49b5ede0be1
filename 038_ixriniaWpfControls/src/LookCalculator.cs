/*
 * Implements a templated WPF calculator control. OnApplyTemplate finds the named buttons in the
 * template and tags each function button with a CalculatorCommand. Clicks then go either to digit
 * entry or to ExecuteCommand. Entry is text-driven: digits and the decimal symbol edit Text, and
 * every Text change reparses it into Value. Binary operators keep their left operand and operator
 * in m_PendingValue and m_PendingCommand, and CalculatePending resolves them when the next
 * operator or Equals arrives; unary commands go through the same routine without disturbing that
 * pending operation. The m_ClearNumber flag makes the next digit or decimal point start a fresh
 * number instead of appending.
 */
using ixrinia.WpfControls;
using ixrinia.Utilities;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Represents a calculator.
    /// </summary>
    [TemplatePart(Name = "PART_BS", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CE", Type = typeof(Button))]
    [TemplatePart(Name = "PART_C", Type = typeof(Button))]
    [TemplatePart(Name = "PART_MC", Type = typeof(Button))]
    [TemplatePart(Name = "PART_MR", Type = typeof(Button))]
    [TemplatePart(Name = "PART_MS", Type = typeof(Button))]
    [TemplatePart(Name = "PART_MAdd", Type = typeof(Button))]

    [TemplatePart(Name = "PART_Digit0", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Digit1", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Digit2", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Digit3", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Digit4", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Digit5", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Digit6", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Digit7", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Digit8", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Digit9", Type = typeof(Button))]

    [TemplatePart(Name = "PART_Sign", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Decimal", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Add", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Subtract", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Multiply", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Divide", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Equals", Type = typeof(Button))]
    [TemplatePart(Name = "PART_SqRoot", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Percent", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Reciprocal", Type = typeof(Button))]

    [TemplatePart(Name = "PART_MemoryStatus", Type = typeof(TextBlock))]

    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    public class LookCalculator : Control
    {

        #region Public Enums

        /// <summary>
        /// Commands carried in each function button's Tag and dispatched by ExecuteCommand. None
        /// means no binary operation is waiting, which makes CalculatePending return after only
        /// resetting IsError.
        /// </summary>
        public enum CalculatorCommand
        {
            None,
            BackSpace,
            Clear,
            ClearAll,
            Decimal,
            Add,
            Subtract,
            Multiply,
            Divide,
            ChangeSign,
            SqRoot,
            Percent,
            Reciprocal,
            Equals,
            MemoryClear,
            MemoryRecall,
            MemoryStore,
            MemoryAdd
        }

        #endregion

        #region Public Properties

        #region DecimalSymbol

        /// <summary>
        /// Defaults to a period. It is consulted only by the Decimal command and by GetCurrentText,
        /// not when results are formatted.
        /// </summary>
        public static readonly DependencyProperty DecimalSymbolProperty = DependencyProperty.Register("DecimalSymbol", typeof(string), typeof(LookCalculator), new PropertyMetadata("."));
        public string DecimalSymbol
        {
            get { return (string)GetValue(DecimalSymbolProperty); }
            set { SetValue(DecimalSymbolProperty, value); }
        }

        #endregion

        #region DigitGroupingSymbol

        /// <summary>
        /// Passed to NumberFormatter.ValidateAndConvert whenever text is parsed into a number, both
        /// in GetValueFromText and in GetCurrentText.
        /// </summary>
        public static readonly DependencyProperty DigitGroupingSymbolProperty = DependencyProperty.Register("DigitGroupingSymbol", typeof(string), typeof(LookCalculator), new PropertyMetadata(","));
        public string DigitGroupingSymbol
        {
            get { return (string)GetValue(DigitGroupingSymbolProperty); }
            set { SetValue(DigitGroupingSymbolProperty, value); }
        }

        #endregion

        #region IsError

        /// <summary>
        /// Set only by SetError and cleared by Clear, ClearAll and each new calculation. While it is true,
        /// CalculatePending does not rewrite Text, so the error message stays on display.
        /// </summary>
        public static readonly DependencyProperty IsErrorProperty = DependencyProperty.Register("IsError", typeof(bool), typeof(LookCalculator), new PropertyMetadata(false));
        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
            set { SetValue(IsErrorProperty, value); }
        }

        #endregion

        #region HasMemoryValue

        /// <summary>
        /// Set true by MemoryStore and false by MemoryClear; MemoryAdd leaves it unchanged. Its
        /// change callback shows or collapses the PART_MemoryStatus indicator.
        /// </summary>
        public static readonly DependencyProperty HasMemoryValueProperty = DependencyProperty.Register("HasMemoryValue", typeof(bool), typeof(LookCalculator), new PropertyMetadata(false, OnHasMemoryValuePropertyChanged));
        public bool HasMemoryValue
        {
            get { return (bool)GetValue(HasMemoryValueProperty); }
            set { SetValue(HasMemoryValueProperty, value); }
        }
        private static void OnHasMemoryValuePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            LookCalculator c = sender as LookCalculator;
            // The indicator field is filled only when the template has been applied and contains
            // that part, so before then the callback does nothing.
            if (c?.m_MemoryStatus != null)
                c.m_MemoryStatus.Visibility = c.HasMemoryValue ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region MaxLength

        /// <summary>
        /// Zero, the default, means no limit. A positive value truncates typed text to its first
        /// MaxLength characters: with MaxLength 3, typing 4 after 123 gives 1234, which is cut back
        /// to 123.
        /// </summary>
        public static readonly DependencyProperty MaxLengthProperty = DependencyProperty.Register("MaxLength", typeof(int), typeof(LookCalculator), new PropertyMetadata(0));
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        #endregion

        #region MemoryValue

        /// <summary>
        /// The memory register. MemoryAdd adds the current Value to it, and MemoryRecall copies it
        /// into Value and Text.
        /// </summary>
        public static readonly DependencyProperty MemoryValueProperty = DependencyProperty.Register("MemoryValue", typeof(double), typeof(LookCalculator), new PropertyMetadata(0.0d));
        public double MemoryValue
        {
            get { return (double)GetValue(MemoryValueProperty); }
            set { SetValue(MemoryValueProperty, value); }
        }

        #endregion

        #region Text

        /// <summary>
        /// Text is the source of all entry: it binds two-way by default, and every change reparses
        /// it into Value through OnTextPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(LookCalculator), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextPropertyChanged));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void OnTextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            LookCalculator c = sender as LookCalculator;
            // Text that is empty or that NumberFormatter rejects yields a Value of 0.
            if (c != null)
                c.Value = c.GetValueFromText(c.Text);
        }

        #endregion

        #region TextBox

        /// <summary>
        /// Optional external text box. When it is set, GetCurrentText removes its selected span
        /// from Text before new input is appended, so typing replaces the selection.
        /// </summary>
        public static readonly DependencyProperty TextBoxProperty = DependencyProperty.Register("TextBox", typeof(TextBox), typeof(LookCalculator), new FrameworkPropertyMetadata(null));
        public TextBox TextBox
        {
            get { return (TextBox)GetValue(TextBoxProperty); }
            set { SetValue(TextBoxProperty, value); }
        }

        #endregion

        #region Value

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(LookCalculator), new PropertyMetadata(0.0d, OnValuePropertyChanged));
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValuePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #endregion

        #region Private Members

        /// <summary>
        /// Template parts, each null when the template lacks that part; the buttons are stored only
        /// while their click handlers are wired.
        /// </summary>
        Button m_ButtonBS;
        Button m_ButtonCE;
        Button m_ButtonC;
        Button m_ButtonMC;
        Button m_ButtonMR;
        Button m_ButtonMS;
        Button m_ButtonMAdd;
        /// <summary>
        /// Indexed by digit and filled from PART_Digit0 through PART_Digit9.
        /// </summary>
        Button[] m_ButtonDigits;
        Button m_ButtonSign;
        Button m_ButtonDecimal;
        Button m_ButtonAdd;
        Button m_ButtonSubtract;
        Button m_ButtonMultiply;
        Button m_ButtonDivide;
        Button m_ButtonEquals;
        Button m_ButtonSqRoot;
        Button m_ButtonPercent;
        Button m_ButtonReciprocal;

        TextBlock m_MemoryStatus;
         
        /// <summary>
        /// Left operand of the waiting binary operation.
        /// </summary>
        double m_PendingValue;
        /// <summary>
        /// Operation waiting for its right operand; None when nothing is pending.
        /// </summary>
        CalculatorCommand m_PendingCommand;
        /// <summary>
        /// True after an operator, a unary command or Equals, or when the displayed text is not a
        /// number. The next digit or decimal point then replaces the text rather than appending to
        /// it.
        /// </summary>
        bool m_ClearNumber;

        #endregion

        #region Constructors

        /// <summary>
        /// Points the default style key at this type, so the style keyed by LookCalculator in the
        /// theme resources supplies the template.
        /// </summary>
        static LookCalculator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LookCalculator), new FrameworkPropertyMetadata(typeof(LookCalculator)));
        }

        public LookCalculator()
        {
            this.DefaultStyleKey = typeof(LookCalculator);
        }

        #endregion

        #region Control

        /// <summary>
        /// Each part is optional: a missing or wrongly typed part yields null and is skipped.
        /// Function buttons get their command in Tag so that one handler serves them all; digit
        /// buttons get no Tag and use their own handler.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_ButtonBS = this.GetTemplateChild("PART_BS") as Button;
            if (m_ButtonBS != null)
            {
                m_ButtonBS.Tag = CalculatorCommand.BackSpace;
                m_ButtonBS.Click += OnFunctionButtonClicked;
            }
            m_ButtonCE = this.GetTemplateChild("PART_CE") as Button;
            if (m_ButtonCE != null)
            {
                m_ButtonCE.Tag = CalculatorCommand.Clear;
                m_ButtonCE.Click += OnFunctionButtonClicked;
            }
            m_ButtonC = this.GetTemplateChild("PART_C") as Button;
            if (m_ButtonC != null)
            {
                m_ButtonC.Tag = CalculatorCommand.ClearAll;
                m_ButtonC.Click += OnFunctionButtonClicked;
            }
            m_ButtonMC = this.GetTemplateChild("PART_MC") as Button;
            if (m_ButtonMC != null)
            {
                m_ButtonMC.Tag = CalculatorCommand.MemoryClear;
                m_ButtonMC.Click += OnFunctionButtonClicked;
            }
            m_ButtonMR = this.GetTemplateChild("PART_MR") as Button;
            if (m_ButtonMR != null)
            {
                m_ButtonMR.Tag = CalculatorCommand.MemoryRecall;
                m_ButtonMR.Click += OnFunctionButtonClicked;
            }
            m_ButtonMS = this.GetTemplateChild("PART_MS") as Button;
            if (m_ButtonMS != null)
            {
                m_ButtonMS.Tag = CalculatorCommand.MemoryStore;
                m_ButtonMS.Click += OnFunctionButtonClicked;
            }
            m_ButtonMAdd = this.GetTemplateChild("PART_MAdd") as Button;
            if (m_ButtonMAdd != null)
            {
                m_ButtonMAdd.Tag = CalculatorCommand.MemoryAdd;
                m_ButtonMAdd.Click += OnFunctionButtonClicked;
            }


            m_ButtonDigits = new Button[10];
            for (int i = 0; i < 10; i++)
            {
                m_ButtonDigits[i] = this.GetTemplateChild("PART_Digit" + i.ToString()) as Button;
                if (m_ButtonDigits[i] != null)
                {
                    m_ButtonDigits[i].Click += OnDigitButtonClicked;
                }
            }

            m_ButtonSign = this.GetTemplateChild("PART_Sign") as Button;
            if (m_ButtonSign != null)
            {
                m_ButtonSign.Tag = CalculatorCommand.ChangeSign;
                m_ButtonSign.Click += OnFunctionButtonClicked;
            }

            m_ButtonDecimal = this.GetTemplateChild("PART_Decimal") as Button;
            if (m_ButtonDecimal != null)
            {
                m_ButtonDecimal.Tag = CalculatorCommand.Decimal;
                m_ButtonDecimal.Click += OnFunctionButtonClicked;
            }
            m_ButtonAdd = this.GetTemplateChild("PART_Add") as Button;
            if (m_ButtonAdd != null)
            {
                m_ButtonAdd.Tag = CalculatorCommand.Add;
                m_ButtonAdd.Click += OnFunctionButtonClicked;
            }
            m_ButtonSubtract = this.GetTemplateChild("PART_Subtract") as Button;
            if (m_ButtonSubtract != null)
            {
                m_ButtonSubtract.Tag = CalculatorCommand.Subtract;
                m_ButtonSubtract.Click += OnFunctionButtonClicked;
            }
            m_ButtonMultiply = this.GetTemplateChild("PART_Multiply") as Button;
            if (m_ButtonMultiply != null)
            {
                m_ButtonMultiply.Tag = CalculatorCommand.Multiply;
                m_ButtonMultiply.Click += OnFunctionButtonClicked;
            }
            m_ButtonDivide = this.GetTemplateChild("PART_Divide") as Button;
            if (m_ButtonDivide != null)
            {
                m_ButtonDivide.Tag = CalculatorCommand.Divide;
                m_ButtonDivide.Click += OnFunctionButtonClicked;
            }
            m_ButtonEquals = this.GetTemplateChild("PART_Equals") as Button;
            if (m_ButtonEquals != null)
            {
                m_ButtonEquals.Tag = CalculatorCommand.Equals;
                m_ButtonEquals.Click += OnFunctionButtonClicked;
            }
            m_ButtonSqRoot = this.GetTemplateChild("PART_SqRoot") as Button;
            if (m_ButtonSqRoot != null)
            {
                m_ButtonSqRoot.Tag = CalculatorCommand.SqRoot;
                m_ButtonSqRoot.Click += OnFunctionButtonClicked;
            }
            m_ButtonPercent = this.GetTemplateChild("PART_Percent") as Button; ;
            if (m_ButtonPercent != null)
            {
                m_ButtonPercent.Tag = CalculatorCommand.Percent;
                m_ButtonPercent.Click += OnFunctionButtonClicked;
            }
            m_ButtonReciprocal = this.GetTemplateChild("PART_Reciprocal") as Button;
            if (m_ButtonReciprocal != null)
            {
                m_ButtonReciprocal.Tag = CalculatorCommand.Reciprocal;
                m_ButtonReciprocal.Click += OnFunctionButtonClicked;
            }
            m_MemoryStatus = this.GetTemplateChild("PART_MemoryStatus") as TextBlock;
        }

        /// <summary>
        /// Appends the clicked digit to the current text and writes the result to Text, which
        /// reparses Value.
        /// </summary>
        void OnDigitButtonClicked(object sender, RoutedEventArgs e)
        {
            string text = GetCurrentText();

            // After an operation the displayed result is discarded, so pressing 2, +, 3 shows 3
            // rather than 23.
            if (m_ClearNumber)
            {
                m_ClearNumber = false;
                text = string.Empty;
            }
            Button button = sender as Button;
            // The digit is the last character of the button's Name, so PART_Digit7 gives 7. This
            // depends on the template's element names ending in the digit.
            string val = button?.Name.Substring(button.Name.Length - 1);
            string newVal = text + val;
            // Truncation keeps the leading characters, so once the limit is reached, further
            // digits are dropped.
            if (this.MaxLength > 0 && newVal.Length > this.MaxLength)
            {
                newVal = newVal.Substring(0, this.MaxLength);
            }
            this.Text = newVal;
            e.Handled = true;
        }

        void OnFunctionButtonClicked(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Tag holds the CalculatorCommand assigned in OnApplyTemplate.
                ExecuteCommand((CalculatorCommand)button.Tag);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Applies m_PendingCommand with m_PendingValue as the left operand and the current Value
        /// as the right, stores the result in Value, then rewrites Text from it. Trace of 8 − 3 =:
        /// Subtract leaves 8 pending, typing 3 sets Value to 3, and here Value becomes 8 − 3 = 5
        /// and Text becomes 5.
        /// </summary>
        void CalculatePending()
        {
            // The error flag is reset first so that an earlier error does not block the display of
            // this result.
            IsError = false;
            switch (m_PendingCommand)
            {
                case CalculatorCommand.None:
                    return;
                case CalculatorCommand.Add:
                    this.Value = m_PendingValue + this.Value;
                    break;
                case CalculatorCommand.Subtract:
                    this.Value = m_PendingValue - this.Value;
                    break;
                case CalculatorCommand.Multiply:
                    this.Value = m_PendingValue * this.Value;
                    break;
                case CalculatorCommand.Divide:
                    // A zero divisor skips the division and shows the message through SetError.
                    // With IsError then true, the final Text update below is skipped and the
                    // message stays.
                    if (this.Value == 0.0d)
                    {
                        SetError(@"Divide by zero");
                    }
                    else
                    {
                        this.Value = m_PendingValue / this.Value;
                    }
                    break;
                // The unary cases are reached only through ExecuteCommand, which temporarily makes
                // them the pending command. They act on Value alone and ignore m_PendingValue.
                case CalculatorCommand.ChangeSign:
                    this.Value *= -1.0d;
                    break;
                case CalculatorCommand.SqRoot:
                    this.Value = Math.Sqrt(this.Value);
                    break;
                // Divides the current value by 100, so 50 becomes 0.5.
                case CalculatorCommand.Percent:
                    this.Value /= 100.0d;
                    break;
                case CalculatorCommand.Reciprocal:
                    if (this.Value == 0.0d)
                    {
                        SetError(@"Divide by zero");
                    }
                    else
                    {
                        this.Value = 1.0d / this.Value;
                    }
                    break;
            }

            // Writing Text here also reparses it into Value through OnTextPropertyChanged.
            if (!IsError)
                this.Text = GetTextFromValue();
        }

        /// <summary>
        /// Dispatches one command. Editing commands change Text directly, binary operators resolve
        /// any pending operation before queuing themselves, and unary commands are applied at once.
        /// </summary>
        private void ExecuteCommand(CalculatorCommand command)
        {
            switch (command)
            {
                // Removes the last character, leaving empty text as it is. The shortened text
                // reparses into Value.
                case CalculatorCommand.BackSpace:
                    if (this.Text.Length > 0)
                    {
                        this.Text = this.Text.Substring(0, this.Text.Length - 1);
                    }
                    break;
                // Clear resets only the current entry to 0 and keeps the pending operation and its
                // operand; ClearAll below also drops those.
                case CalculatorCommand.Clear:
                    IsError = false;
                    this.Value = 0.0d;
                    this.Text = GetTextFromValue();
                    break;
                case CalculatorCommand.ClearAll:
                    IsError = false;
                    this.Value = 0.0d;
                    this.Text = GetTextFromValue();
                    m_PendingCommand = CalculatorCommand.None;
                    m_PendingValue = 0.0d;
                    break;
                // When the previous text is to be discarded, a new number starts as 0. The symbol
                // is added only if the text lacks it, so pressing it twice still gives one symbol;
                // after an operator the result is 0 followed by the symbol.
                case CalculatorCommand.Decimal:
                    string current = GetCurrentText();
                    if (m_ClearNumber)
                    {
                        current = "0";
                        m_ClearNumber = false;
                        this.Value = 0.0d;
                    }
                    if (!current.Contains(this.DecimalSymbol))
                    {
                        current += this.DecimalSymbol;
                    }
                    if (this.MaxLength > 0 && current.Length > this.MaxLength)
                    {
                        current = current.Substring(0, this.MaxLength);
                    }
                    this.Text = current;
                    break;
                case CalculatorCommand.MemoryClear:
                    MemoryValue = 0.0d;
                    HasMemoryValue = false;
                    break;
                // Writes the stored value into Value and Text but leaves m_ClearNumber as it was,
                // so a following digit may append to the recalled number.
                case CalculatorCommand.MemoryRecall:
                    this.Value = MemoryValue;
                    this.Text = GetTextFromValue();
                    break;
                case CalculatorCommand.MemoryStore:
                    MemoryValue = this.Value;
                    HasMemoryValue = true;
                    break;
                case CalculatorCommand.MemoryAdd:
                    MemoryValue += this.Value;
                    break;
                // Operations chain left to right: in 2 + 3 ×, pressing × shows 5 and keeps 5 as
                // the new left operand. Setting m_ClearNumber makes the next digit start the right
                // operand.
                case CalculatorCommand.Add:
                case CalculatorCommand.Subtract:
                case CalculatorCommand.Multiply:
                case CalculatorCommand.Divide:
                    CalculatePending();
                    m_PendingCommand = command;
                    m_PendingValue = this.Value;
                    m_ClearNumber = true;
                    break;
                case CalculatorCommand.ChangeSign:
                case CalculatorCommand.SqRoot:
                case CalculatorCommand.Percent:
                case CalculatorCommand.Reciprocal:
                    // The pending binary operation is saved and restored around the call so that a
                    // unary command can run in the middle of an entry: 2 + 9 √ shows 3, and = then
                    // gives 5.
                    CalculatorCommand savedCommand = m_PendingCommand;
                    double savedValue = m_PendingValue;
                    m_PendingCommand = command;
                    m_PendingValue = this.Value; ;
                    CalculatePending();
                    m_PendingCommand = savedCommand;
                    m_PendingValue = savedValue;
                    m_ClearNumber = true;
                    break;
                // If a new number was typed since the last operation, that number is kept in
                // m_PendingValue after evaluation; otherwise the old left operand is.
                // m_PendingCommand becomes None, so a second Equals leaves the display as it is.
                case CalculatorCommand.Equals:
                    double restoreValue = m_PendingValue;
                    if (!m_ClearNumber)
                        restoreValue = this.Value;

                    CalculatePending();
                    m_PendingCommand = CalculatorCommand.None;
                    m_PendingValue = restoreValue;
                    m_ClearNumber = true;
                    break;
            }
        }

        /// <summary>
        /// Shows the message in Text and raises IsError. The Text change still reparses Value from
        /// the message.
        /// </summary>
        void SetError(string error)
        {
            IsError = true;
            Text = error;
        }

        /// <summary>
        /// Returns the text that new input should extend: Text minus any selection in the attached
        /// TextBox, trimmed. It also sets m_ClearNumber when that text is not empty, is not just
        /// the decimal symbol, and is not a number NumberFormatter accepts. An error message or
        /// other non-number is therefore replaced by the next digit.
        /// </summary>
        string GetCurrentText()
        {
            string text = this.Text;

            if ((this.TextBox != null) && (this.TextBox.SelectionLength > 0))
            {
                // Selection start and length are indexes into the TextBox's own text, and they are
                // applied here to Text.
                text = text.Remove(this.TextBox.SelectionStart, this.TextBox.SelectionLength);
            }

            text = text.Trim();

            double val;
            if (!string.IsNullOrEmpty(text) && text != DecimalSymbol && !NumberFormatter.ValidateAndConvert(text, this.DigitGroupingSymbol, out val))
            {
                this.m_ClearNumber = true;
            }

            return text;
        }

        /// <summary>
        /// Formats with the invariant culture, so the result uses a period as the decimal separator
        /// and no grouping, whatever DecimalSymbol and DigitGroupingSymbol hold.
        /// </summary>
        string GetTextFromValue()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Empty or unparsable text maps to 0 rather than throwing.
        /// </summary>
        double GetValueFromText(string text)
        {
            double result;
            if (!string.IsNullOrEmpty(text) && NumberFormatter.ValidateAndConvert(text, DigitGroupingSymbol, out result))
                return result;
            else
                return 0.0d;
        }

        #endregion

    }
}
