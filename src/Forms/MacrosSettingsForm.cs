/*
 * Builds a four-tab settings dialog in code. InitializeComponent creates the tab control, the four
 * pages and two buttons, and the constructor then fills each page with WinForms controls next to
 * hosted WPF settings controls. On the format and paste pages, the WinForms controls are seeded
 * from SettingsManager, and each change is pushed into the matching WPF control through its
 * setter. The WPF controls report mode changes back through events, which show or enable the
 * relevant WinForms panels. Accept and Reset call the same pair of methods on every WPF control,
 * save once through SettingsManager, and close the form after a message box.
 */
using BrateLin.Controls;
using BrateLin.Controls.MacrosSettingsControls;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection;
using BrateLin.Entities.FormatConditionsBlock.MacrosSection.Format;
using BrateLin.Managers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;

namespace BrateLin.Forms
{
	/// <summary>
	/// Settings window. Its format and paste pages keep WinForms editors and WPF controls in step,
	/// and its fill/axes and highlighting pages host WPF controls only.
	/// </summary>
	public class MacrosSettingsForm: BaseForm
	{
		/// <summary>
		/// Last mode number received from FormatModeChanged; it stays 0 until that event fires.
		/// UpdateNegativeNumbersListBox reads it: mode 1 adds digit grouping to the negative-number
		/// examples and mode 2 adds the currency designation.
		/// </summary>
		private int _currentRadioButton;
		/// <summary>
		/// WPF format control that receives every value edited on the format page's right-hand
		/// side.
		/// </summary>
		private FormatMacroSettings _formatMacroWpf;
		/// <summary>
		/// Containers that SwitchingFormatRadioButtons hides and shows per format mode; hidden
		/// controls take no space in the TopDown flow, so the visible ones close up.
		/// </summary>
		private FlowLayoutPanel countSelectPanel, typeSelectPanel, designationSelectPanel, separatorSelectPanel, negativeNumbersTypeSelectPanel;
		private Label _countSelectionLabel, _typeSelectionLabel, _designationSelectionLabel, _negativeNumbersTypeSelectionLabel;
		private NumericUpDown _spinnerControl;
		private ListBox _dateFormatListBox, _fractionalFormatListBox, _timeFormatListBox, _negativeNumbersTypeListBox;
		private TextBox _allFormatsTextBox;
		private ComboBox _currencyDesignationComboBox;
		private CheckBox _separatorOfDigitsGroups;

		/// <summary>
		/// WPF paste control. Its PasteModeChanged event drives whether the operation group is
		/// enabled.
		/// </summary>
		private PasteMacroSettings _pasteMacroWpf;
		/// <summary>
		/// Holds the five operation radio buttons; enabled only while the paste mode is 1.
		/// </summary>
		private TableLayoutPanel operationTableLayout;
		private RadioButton _noneOperationRadioButton, _additionRadioButton, _subtractionRadioButton, _multiplicationRadioButton, _divisionRadioButton;
		private FlowLayoutPanel moreSelectPanel;
		private CheckBox _skipEmptyCells, _transposition;

		private FillMacroSettings _fillMacroWpf;
		private AxesMacroSettings _axesMacroWpf;
		private GroupBox _fillGroupBox, _axesGroupBox;

		private SettingsHighlightingCellsControl _highlightingCellsWpf;

		/// <summary>
		/// Released in Dispose only when it is non-null.
		/// </summary>
		private IContainer components;
		private TabControl tabControl1;
		private Button AcceptButton;
		private Button ResetButton;
		private TabPage FormatTabPage, PasteTabPage, FillAndAxesTabPage, HighlightingTabPage;

		/// <summary>
		/// InitializeComponent must run first, because the lines below read AcceptButton.Height and
		/// place tabControl1, ResetButton and AcceptButton, which it creates.
		/// </summary>
		public MacrosSettingsForm()
		{
			InitializeComponent();
			ScreenLocation(0, 0, 0, 0);

			// Two rows: the tab control takes all remaining height, and the button row gets a
			// fixed height.
			var mainFormLayout = new TableLayoutPanel()
            {
				Dock = DockStyle.Fill,
				ColumnCount = 1,
				RowCount = 2,
				Padding = new Padding(0, 5, 0, 0),
			};
			mainFormLayout.RowStyles.Add(    new RowStyle(SizeType.Percent, 100));
			// Button height plus 10 leaves room for the button panel's 5-pixel top and bottom
			// margins; with the 48-pixel button height set in InitializeComponent, the row is 58
			// pixels.
			mainFormLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, AcceptButton.Height + 10));
			Controls.Add(mainFormLayout);

			// Pages are filled before the tab control is moved into the top row.
			InitPages();
			mainFormLayout.Controls.Add(tabControl1, 0, 0);

			var formButtonsLayout = new FlowLayoutPanel()
			{
				Dock = DockStyle.Right,
				AutoSize = true,
				AutoSizeMode = AutoSizeMode.GrowAndShrink,
				Margin = new Padding(0, 5, 0, 5),
			};
			// Adding the buttons here takes them out of the form's own Controls collection, since
			// a control has only one parent, so their Location values from InitializeComponent no
			// longer apply. Being docked right, the panel shows Reset to the left of Accept.
			formButtonsLayout.Controls.Add(ResetButton);
			formButtonsLayout.Controls.Add(AcceptButton);
			mainFormLayout.Controls.Add(formButtonsLayout, 0, 1);
		}

		/// <summary>
		/// Each Init method fills one tab page created in InitializeComponent.
		/// </summary>
		private void InitPages()
		{
			InitFormatPage();
			InitPastePage();
			InitFillAndAxesPage();
			InitHighlightingPage();
		}

		/// <summary>
		/// Left column hosts the WPF format control, and the right column holds the "Дополнительно"
		/// group of editor panels. Handlers are attached before BindingFormatsData runs, so seeding
		/// the editors from SettingsManager fires them and pushes the saved values into
		/// _formatMacroWpf too.
		/// </summary>
		private void InitFormatPage()
		{
			var mainPanel = new TableLayoutPanel()
			{
				Dock = DockStyle.Fill,
				ColumnCount = 2,
				RowCount = 1,
			};
			mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));

			// Основные формы
			_spinnerControl = new NumericUpDown()
			{
				Size = new Size(70, 30),
				TabStop = false,
				AutoSize = true,
				Margin = new Padding(2),
				MinimumSize = new Size(70, 30),
				ReadOnly = true,
			};

			// Date, fractional and time lists share one slot in typeSelectPanel, and only the one
			// matching the mode is made visible.
			_dateFormatListBox = new ListBox()
			{
				FormattingEnabled = true,
				Margin = new Padding(2),
				MinimumSize = new Size(225, 120),
				Size= new Size(225, 120),
				TabStop = false,
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
				BorderStyle = BorderStyle.FixedSingle,
			};
			
			_fractionalFormatListBox = new ListBox()
			{
				FormattingEnabled = true,
				Margin = new Padding(2),
				MinimumSize = new Size(225, 120),
				Size = new Size(225, 120),
				TabStop = false,
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
				BorderStyle = BorderStyle.FixedSingle,
			};

			_timeFormatListBox = new ListBox()
			{
				FormattingEnabled = true,
				Margin = new Padding(2),
				MinimumSize = new Size(225, 120),
				Size = new Size(225, 100),
				TabStop = false,
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
				BorderStyle = BorderStyle.FixedSingle,
			};

			_currencyDesignationComboBox = new ComboBox()
			{
				FormattingEnabled = true,
				Margin = new Padding(2),
				MinimumSize = new Size(200, 30),
				Size = new Size(200, 30),
				TabStop = false,
				DropDownStyle = ComboBoxStyle.DropDownList,
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
			};

			// Its change rebuilds the negative-number examples, but grouping is applied there only
			// in mode 1.
			_separatorOfDigitsGroups = new CheckBox()
			{
				Margin = new Padding(2),
				MinimumSize = new Size(225, 30),
				Size = new Size(225, 30),
				TabStop = false,
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
				Text = "Разделитель групп разрядов ( )",
			};

			_negativeNumbersTypeListBox = new ListBox()
			{
				FormattingEnabled = true,
				Margin = new Padding(2),
				MinimumSize = new Size(225, 120),
				Size = new Size(225, 120),
				TabStop = false,
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
				BorderStyle = BorderStyle.FixedSingle,
			};
			// Owner-drawn with a fixed 20-pixel row height so that
			// NegativeNumbersTypeListBox_DrawItem can colour individual rows.
			_negativeNumbersTypeListBox.DrawMode = DrawMode.OwnerDrawVariable;
			_negativeNumbersTypeListBox.MeasureItem += (s, e) => e.ItemHeight = 20;
			_negativeNumbersTypeListBox.DrawItem += NegativeNumbersTypeListBox_DrawItem;

			_allFormatsTextBox = new TextBox()
			{
				Margin = new Padding(2),
				MinimumSize = new Size(200, 30),
				Size = new Size(200, 30),
				TabStop = false,
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
			};

			// Ивенты изменения состояния для основных форм
			_spinnerControl.ValueChanged += SpinnerControl_ValueChanged;
			_separatorOfDigitsGroups.CheckedChanged += SeparatorOfDigitsGroups_CheckedChanged;

			_dateFormatListBox.SelectedIndexChanged += DateFormatListBox_SelectedIndexChanged;
			_timeFormatListBox.SelectedIndexChanged += TimeFormatListBox_SelectedIndexChanged;
			_fractionalFormatListBox.SelectedIndexChanged += FractionalFormatListBox_SelectedIndexChanged;
			_currencyDesignationComboBox.SelectedIndexChanged += CurrencyDesignationComboBox_SelectedIndexChanged;
			_negativeNumbersTypeListBox.SelectedIndexChanged += NegativeNumbersTypeListBox_SelectedIndexChanged;
			// Fires on every keystroke, so each edit of the text is passed straight to the WPF
			// control.
			_allFormatsTextBox.TextChanged += AllFormatsTextBox_SelectedIndexChanged;

			// Дополнительные формы
			_countSelectionLabel = new Label()
			{
				Anchor = AnchorStyles.Left,
				Text = "Число десятичных знаков:",
				AutoSize = true,
				TextAlign = ContentAlignment.MiddleLeft,
			};
			_typeSelectionLabel = new Label()
			{
				Anchor = AnchorStyles.Left,
				Text = "Тип:",
				AutoSize = true,
				TextAlign = ContentAlignment.MiddleLeft,
			};
			_designationSelectionLabel = new Label()
			{
				Anchor = AnchorStyles.Left,
				Text = "Обозначение:",
				AutoSize = true,
				TextAlign = ContentAlignment.MiddleLeft,
			};
			_negativeNumbersTypeSelectionLabel = new Label()
			{
				Anchor = AnchorStyles.Left,
				Text = "Отрицательные числа:",
				AutoSize = true,
				TextAlign = ContentAlignment.MiddleLeft,
			};

			var additionalGroupBox = new GroupBox()
			{
				TabStop = false,
				Dock = DockStyle.Fill,
				Text = "Дополнительно",
			};
			var additionalPanel = new FlowLayoutPanel()
			{
				Dock = DockStyle.Fill,
				FlowDirection = FlowDirection.TopDown,
			};
			additionalGroupBox.Controls.Add(additionalPanel);

			// Decimal-count panel, shown for modes 1, 2, 3, 6 and 8.
			countSelectPanel = new FlowLayoutPanel()
			{
				Dock = DockStyle.Top,
				Anchor = AnchorStyles.Left | AnchorStyles.Right,
				AutoSize = true,
				FlowDirection = FlowDirection.TopDown,
			};
			countSelectPanel.Controls.Add(_countSelectionLabel);
			countSelectPanel.Controls.Add(_spinnerControl);

			separatorSelectPanel = new FlowLayoutPanel()
			{
				Dock = DockStyle.Top,
				Anchor = AnchorStyles.Left | AnchorStyles.Right,
				AutoSize = true,
				FlowDirection = FlowDirection.TopDown,
			};
			separatorSelectPanel.Controls.Add(_separatorOfDigitsGroups);

			typeSelectPanel = new FlowLayoutPanel()
			{
				Dock = DockStyle.Top,
				Anchor = AnchorStyles.Left | AnchorStyles.Right,
				AutoSize = true,
				FlowDirection = FlowDirection.TopDown,
			};
			// One label and four type editors; SwitchingFormatRadioButtons makes the panel visible
			// together with exactly one of the four.
			typeSelectPanel.Controls.Add(_typeSelectionLabel);
			typeSelectPanel.Controls.Add(_fractionalFormatListBox);
			typeSelectPanel.Controls.Add(_dateFormatListBox);
			typeSelectPanel.Controls.Add(_timeFormatListBox);
			typeSelectPanel.Controls.Add(_allFormatsTextBox);

			designationSelectPanel = new FlowLayoutPanel()
			{
				Dock = DockStyle.Top,
				Anchor = AnchorStyles.Left | AnchorStyles.Right,
				AutoSize = true,
				FlowDirection = FlowDirection.TopDown,
			};
			designationSelectPanel.Controls.Add(_designationSelectionLabel);
			designationSelectPanel.Controls.Add(_currencyDesignationComboBox);

			negativeNumbersTypeSelectPanel = new FlowLayoutPanel()
			{
				Dock = DockStyle.Top,
				Anchor = AnchorStyles.Left | AnchorStyles.Right,
				AutoSize = true,
				FlowDirection = FlowDirection.TopDown,
			};
			negativeNumbersTypeSelectPanel.Controls.Add(_negativeNumbersTypeSelectionLabel);
			negativeNumbersTypeSelectPanel.Controls.Add(_negativeNumbersTypeListBox);

			additionalPanel.Controls.Add(countSelectPanel);
			additionalPanel.Controls.Add(separatorSelectPanel);
			additionalPanel.Controls.Add(typeSelectPanel);
			additionalPanel.Controls.Add(designationSelectPanel);
			additionalPanel.Controls.Add(negativeNumbersTypeSelectPanel);

			// Subscribing before SetRadioButton means any FormatModeChanged raised there already
			// reaches SwitchingFormatRadioButtons, whose panels are all built above.
			_formatMacroWpf = new FormatMacroSettings(this);
			_formatMacroWpf.FormatModeChanged += SwitchingFormatRadioButtons;
			_formatMacroWpf.SetRadioButton();
			var wpfHost = new ElementHost
			{
				Dock = DockStyle.Fill,
				Child = _formatMacroWpf,
			};
			// The form's KeyPreview and KeyDown cover WinForms controls; this handler covers keys
			// seen by the hosted WPF element, so Escape closes the form from either side.
			wpfHost.Child.PreviewKeyUp += WpfElement_PreviewKeyUp;

			// Runs while the editors are not yet on the form, which is why each list gets its own
			// BindingContext inside.
			BindingFormatsData();

			mainPanel.Controls.Add(wpfHost, 0, 0);
			mainPanel.Controls.Add(additionalGroupBox, 1, 0);
			FormatTabPage.Controls.Add(mainPanel);
		}
		/// <summary>
		/// For each lookup dictionary: bind it through a BindingSource, show Value, use Key, then
		/// select the saved setting's position. The saved position is found with IndexOf over the
		/// same dictionary's keys. When the saved value is not a key, IndexOf gives -1 and the list
		/// keeps whatever the binding selected.
		/// </summary>
		private void BindingFormatsData()
		{
			// Основные данные

			_spinnerControl.Value = SettingsManager.NumberOfDecimalPlaces;
			_separatorOfDigitsGroups.Checked = SettingsManager.SeparatorOfDigitsGroups;

			// Даты
			var bindingDateSource = new BindingSource(ExcellCellFormatExamples.DateExamples, null);
			_dateFormatListBox.DataSource = bindingDateSource;
			_dateFormatListBox.DisplayMember = "Value";
			_dateFormatListBox.ValueMember = "Key";
			// A list bound to a DataSource loads its items only once it has a BindingContext.
			// Giving it one now, before it sits on the form, fills the items so that SelectedIndex
			// can be set on the next lines.
			_dateFormatListBox.BindingContext = new BindingContext();
			int dateIndex = ExcellCellFormatExamples.DateExamples.Keys.ToList().IndexOf(SettingsManager.DateFormat);
			if (dateIndex >= 0)
                _dateFormatListBox.SelectedIndex = dateIndex;

			// Время
			var bindingTimeSource = new BindingSource(ExcellCellFormatExamples.TimeExamples, null);
			_timeFormatListBox.DataSource = bindingTimeSource;
			_timeFormatListBox.DisplayMember = "Value";
			_timeFormatListBox.ValueMember = "Key";
			_timeFormatListBox.BindingContext = new BindingContext();
			var timeIndex = ExcellCellFormatExamples.TimeExamples.Keys.ToList().IndexOf(SettingsManager.TimeFormat);
			if (timeIndex >= 0)
				_timeFormatListBox.SelectedIndex = timeIndex;

			// Дроби
			var bindingFractionalSource = new BindingSource(ExcellCellFormatExamples.FractionExamples, null);
			_fractionalFormatListBox.DataSource = bindingFractionalSource;
			_fractionalFormatListBox.DisplayMember = "Value";
			_fractionalFormatListBox.ValueMember = "Key";
			_fractionalFormatListBox.BindingContext = new BindingContext();
			int fractionalIndex = ExcellCellFormatExamples.FractionExamples.Keys.ToList().IndexOf(SettingsManager.FractionalFormat);
			if (fractionalIndex >= 0)
				_fractionalFormatListBox.SelectedIndex = fractionalIndex;

			// Валюта
			var bindingCurrenDesignationSource = new BindingSource(ExcellCellFormatExamples.CurrencyDesignationExamples, null);
			_currencyDesignationComboBox.DataSource = bindingCurrenDesignationSource;
			_currencyDesignationComboBox.DisplayMember = "Value";
			_currencyDesignationComboBox.ValueMember = "Key";
			// Currency is seeded before the negative-number list is built, because
			// UpdateNegativeNumbersListBox reads the combo's text in mode 2.
			_currencyDesignationComboBox.BindingContext = new BindingContext();
			int currencyDesignationIndex = ExcellCellFormatExamples.CurrencyDesignationExamples.Keys.ToList().IndexOf(SettingsManager.CurrencyDesignation);
			if (currencyDesignationIndex >= 0)
				_currencyDesignationComboBox.SelectedIndex = currencyDesignationIndex;

			// Отрицательные числа
			var bindingNegativeNumbersTypeSource = new BindingSource(ExcellCellFormatExamples.NegativeNumbersTypeExamples, null);
			_negativeNumbersTypeListBox.DataSource = bindingNegativeNumbersTypeSource;
			_negativeNumbersTypeListBox.DisplayMember = "Value";
			_negativeNumbersTypeListBox.ValueMember = "Key";
			_negativeNumbersTypeListBox.BindingContext = new BindingContext();

			var nn = ExcellCellFormatExamples.NegativeNumbersTypeExamples;
			// Replaces the plain examples just bound with versions formatted for the already
			// seeded decimal count, separator and currency. The saved type is then selected on the
			// rebuilt list.
			UpdateNegativeNumbersListBox();
			int negativeNumbersTypeIndex = nn.Keys.ToList().IndexOf(SettingsManager.NegativeNumbersType);
			if (negativeNumbersTypeIndex >= 0)
				_negativeNumbersTypeListBox.SelectedIndex = negativeNumbersTypeIndex;

			// Свои форматы

			_allFormatsTextBox.Text = SettingsManager.AllFormats;
		}
		/// <summary>
		/// Draws one row of the negative-number list. Rows 1 and 3 use a red brush and the rest use
		/// the normal text colour, so the colouring follows position: reordering
		/// NegativeNumbersTypeExamples changes which rows are red. e.Index is -1 when there is no
		/// item to draw.
		/// </summary>
		private void NegativeNumbersTypeListBox_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0)
				return;
			var item = (KeyValuePair<ExcelCellFormatHelper.NegativeNumbersType, string>)_negativeNumbersTypeListBox.Items[e.Index];
			e.DrawBackground();
			Brush drawBrush;
			if (e.Index == 1 || e.Index == 3)
				drawBrush = new SolidBrush(Color.Red);
			else
				drawBrush = new SolidBrush(e.ForeColor);
			e.Graphics.DrawString(item.Value, e.Font, drawBrush, e.Bounds);
            e.DrawFocusRectangle();
			// A new brush is created on each draw call and disposed here.
			drawBrush.Dispose();
		}
		/// <summary>
		/// Turns a signed integer example into display text: digit groups separated by spaces, a
		/// comma and zeros for the decimals, then the designation. Example with "-1234", 2, true
		/// and "X": the sign is stripped, 1234 parses, "#,0" gives "1,234" and then "1 234", the
		/// decimals give "1 234,00", the designation gives "1 234,00 X", and the sign is restored
		/// as "-1 234,00 X". Text that does not parse as a long is returned unchanged, with no
		/// decimals or designation. Without grouping, the digits are kept as written, so leading
		/// zeros stay.
		/// </summary>
		private string FormatNegativeExample(string rawValue, int decimalPlaces, bool useDigitGroupSeparator, string currencyDesignation)
		{
			bool isNegative = rawValue.StartsWith("-");
			string numberPart = isNegative ? rawValue.Substring(1) : rawValue;

			if (!long.TryParse(numberPart, out long intVal))
				return rawValue;

			// The invariant culture guarantees a comma as the group mark, which is then swapped
			// for a space regardless of the user's locale.
			string formatted = useDigitGroupSeparator
				? intVal.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture).Replace(",", " ")
				: numberPart;

			if (decimalPlaces > 0)
				formatted += "," + new string('0', decimalPlaces);

			if (!string.IsNullOrEmpty(currencyDesignation))
				formatted += " " + currencyDesignation;

			return isNegative ? "-" + formatted : formatted;
		}
		/// <summary>
		/// Rebuilds the negative-number list with examples matching the current editors and mode,
		/// while keeping the selected type. Setting DataSource can change the selection and fire
		/// SelectedIndexChanged, which pushes that item to the WPF control. That is why the chosen
		/// type is captured first and restored afterwards.
		/// </summary>
		private void UpdateNegativeNumbersListBox()
		{
			int decimalPlaces = (int)_spinnerControl.Value;
			// выбор пользователя, ещё не применённый, остаётся выбранным после перестройки списка
			var selectedType = _negativeNumbersTypeListBox.SelectedItem is KeyValuePair<ExcelCellFormatHelper.NegativeNumbersType, string> pending
				? pending.Key : SettingsManager.NegativeNumbersType;

			// Same keys as the example dictionary, with each value reformatted. Grouping applies
			// only in mode 1 and the currency text only in mode 2, which matches the panels
			// SwitchingFormatRadioButtons shows for those modes. The combo's display text, not its
			// key, is appended.
			var updatedDict = ExcellCellFormatExamples.NegativeNumbersTypeExamples
				.ToDictionary(
					kvp => kvp.Key,
					kvp => FormatNegativeExample(
						kvp.Value,
						(int)_spinnerControl.Value,
						_currentRadioButton == 1 ? _separatorOfDigitsGroups.Checked : false,
						_currentRadioButton == 2 ? _currencyDesignationComboBox.Text : string.Empty
				));

			var bindingSource = new BindingSource(updatedDict, null);
			_negativeNumbersTypeListBox.DataSource = bindingSource;
			_negativeNumbersTypeListBox.DisplayMember = "Value";
			_negativeNumbersTypeListBox.ValueMember = "Key";

			int selectedIndex = updatedDict.Keys.ToList().IndexOf(selectedType);
			if (selectedIndex >= 0)
            {
				// If setting the index throws, the method returns at once and the Invalidate below
				// is skipped.
				try
				{
					_negativeNumbersTypeListBox.SelectedIndex = selectedIndex;
				}
				catch
				{
					return;
				}
            }
			// Forces the owner-drawn rows to repaint with the new texts.
			_negativeNumbersTypeListBox.Invalidate();
		}
		/// <summary>
		/// Handler for FormatModeChanged. It stores the mode, hides every optional editor, rebuilds
		/// the negative-number examples for the new mode, then shows the editors for that mode. For
		/// example, mode 2 shows the decimal count, negative-number and designation panels. Mode 0,
		/// mode 9 or any unlisted value leaves everything hidden.
		/// </summary>
		private void SwitchingFormatRadioButtons(int mode)
		{
			_currentRadioButton = mode;

			countSelectPanel.Visible = false;
			separatorSelectPanel.Visible = false;
			typeSelectPanel.Visible = false;
			designationSelectPanel.Visible = false;
			negativeNumbersTypeSelectPanel.Visible = false;

			_fractionalFormatListBox.Visible = false;
			_dateFormatListBox.Visible = false;
			_timeFormatListBox.Visible = false;
			_allFormatsTextBox.Visible = false;
			// Called after _currentRadioButton is updated so that grouping or currency in the
			// examples follows the new mode.
			UpdateNegativeNumbersListBox();
			switch (mode)
			{
				default:
					break;
				case 1:
					countSelectPanel.Visible = true;
					separatorSelectPanel.Visible = true;
					negativeNumbersTypeSelectPanel.Visible = true;
					break;

				case 2:
					countSelectPanel.Visible = true;
					negativeNumbersTypeSelectPanel.Visible = true;
					designationSelectPanel.Visible = true;
					break;

				case 3:
					countSelectPanel.Visible = true;
					designationSelectPanel.Visible = true;
					break;

				case 4:
					typeSelectPanel.Visible = true;
					_dateFormatListBox.Visible = true;
					break;

				case 5:
					typeSelectPanel.Visible = true;
					_timeFormatListBox.Visible = true;
					break;

				case 6:
					countSelectPanel.Visible = true;
					break;

				case 7:
					typeSelectPanel.Visible = true;
					_fractionalFormatListBox.Visible = true;
					break;

				case 8:
					countSelectPanel.Visible = true;
					break;

				case 10:
					typeSelectPanel.Visible = true;
					_allFormatsTextBox.Visible = true;
					break;
			}
		}

		/// <summary>
		/// Decimal count, grouping and currency all change the text of the negative-number
		/// examples, so their handlers also rebuild that list.
		/// </summary>
		private void SpinnerControl_ValueChanged(object sender, EventArgs e)
		{
			_formatMacroWpf.SetNumberOfDecimalPlaces((int)_spinnerControl.Value);
			UpdateNegativeNumbersListBox();
		}
		private void SeparatorOfDigitsGroups_CheckedChanged(object sender, EventArgs e)
		{
			_formatMacroWpf.SetSeparatorOfDigitsGroups(_separatorOfDigitsGroups.Checked);
			UpdateNegativeNumbersListBox();
		}
		private void DateFormatListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The type pattern skips a null or unexpected selection, so nothing is sent to the WPF
			// control in that case.
			if (_dateFormatListBox.SelectedItem is KeyValuePair<ExcelCellFormatHelper.DateFormat, string> selectedItem)
			{
				_formatMacroWpf.SetDateFormat(selectedItem.Key);
			}
		}
		private void TimeFormatListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_timeFormatListBox.SelectedItem is KeyValuePair<ExcelCellFormatHelper.TimeFormat, string> selectedItem)
			{
				_formatMacroWpf.SetTimeFormat(selectedItem.Key);
			}
		}
		private void FractionalFormatListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_fractionalFormatListBox.SelectedItem is KeyValuePair<ExcelCellFormatHelper.FractionalFormat, string> selectedItem)
			{
				_formatMacroWpf.SetFractionalFormat(selectedItem.Key);
			}
		}
		private void CurrencyDesignationComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_currencyDesignationComboBox.SelectedItem is KeyValuePair<ExcelCellFormatHelper.CurrencyDesignation, string> selectedItem)
			{
				_formatMacroWpf.SetCurrencyDesignation(selectedItem.Key);
			}
			// Rebuilds the examples even when the selection is not a key/value pair.
			UpdateNegativeNumbersListBox();
		}
		private void NegativeNumbersTypeListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_negativeNumbersTypeListBox.SelectedItem is KeyValuePair<ExcelCellFormatHelper.NegativeNumbersType, string> selectedItem)
			{
				_formatMacroWpf.SetNegativeNumbersType(selectedItem.Key);
			}
		}
		private void AllFormatsTextBox_SelectedIndexChanged(object sender, EventArgs e)
        {
			_formatMacroWpf.SetAllFormats(_allFormatsTextBox.Text);
		}

		/// <summary>
		/// Two columns at 65/35: the WPF paste control on the left, and on the right the operation
		/// group (60%) above the extra options (40%).
		/// </summary>
		private void InitPastePage()
		{
			var mainPanel = new TableLayoutPanel()
			{
				Dock = DockStyle.Fill,
				ColumnCount = 2,
				RowCount = 1,
			};
			mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 65));
			mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35));

			var additionalMainPanel = new TableLayoutPanel()
			{
				Dock = DockStyle.Fill,
				ColumnCount = 1,
				RowCount = 2,
			};
			additionalMainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 60));
			additionalMainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 40));
			additionalMainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

			var operationsGroupBox = new GroupBox()
			{
				TabStop = false,
				Dock = DockStyle.Fill,
				Text = "Операция",
			};
			operationTableLayout = new TableLayoutPanel()
			{
				Dock = DockStyle.Fill,
				ColumnCount = 1,
				RowCount = 5,
			};
			operationTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20));
			operationTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20));
			operationTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20));
			operationTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20));
			operationTableLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 20));

			// Radio buttons in the same parent uncheck each other automatically, so at most one
			// operation is checked.
			_noneOperationRadioButton = new RadioButton()
			{
				Checked = false,
				Text = "Отсутствует",
				TabStop = false,
			};
			_additionRadioButton = new RadioButton()
			{
				Checked = false,
				Text = "Сложить",
				TabStop = false,
			};
			_subtractionRadioButton = new RadioButton()
			{
				Checked = false,
				Text = "Вычесть",
				TabStop = false,
			};
			_multiplicationRadioButton = new RadioButton()
			{
				Checked = false,
				Text = "Умножить",
				TabStop = false,
			};
			_divisionRadioButton = new RadioButton()
			{
				Checked = false,
				Text = "Разделить",
				TabStop = false,
			};

			// One handler for all five buttons. CheckedChanged fires on both the button losing the
			// check and the one gaining it, so the handler reads which button is checked rather
			// than the sender. A switch therefore sends the same operation twice.
			_noneOperationRadioButton.CheckedChanged += RadioButton_CheckedChanged;
			_additionRadioButton.CheckedChanged += RadioButton_CheckedChanged;
			_subtractionRadioButton.CheckedChanged += RadioButton_CheckedChanged;
			_multiplicationRadioButton.CheckedChanged += RadioButton_CheckedChanged;
			_divisionRadioButton.CheckedChanged += RadioButton_CheckedChanged;

			operationTableLayout.Controls.Add(_noneOperationRadioButton, 0, 0);
			operationTableLayout.Controls.Add(_additionRadioButton, 0, 1);
			operationTableLayout.Controls.Add(_subtractionRadioButton, 0, 2);
			operationTableLayout.Controls.Add(_multiplicationRadioButton, 0, 3);
			operationTableLayout.Controls.Add(_divisionRadioButton, 0, 4);
			operationsGroupBox.Controls.Add(operationTableLayout);

			var moreGroupBox = new GroupBox()
			{
				TabStop = false,
				Dock = DockStyle.Fill,
				Text = "Дополнительно",
				Padding = new Padding(5, 1, 5, 1),
			};
			_skipEmptyCells = new CheckBox()
			{
				Dock = DockStyle.Top,
				Text= "Пропуск пустых \nстрок",
				Margin = new Padding(0),
				TabStop = false,
				MaximumSize = new System.Drawing.Size(150, 35),
				Size = new Size(150, 35),
			};
			_transposition = new CheckBox()
			{
				Margin = new Padding(0),
				MinimumSize = new Size(150, 30),
				Size = new Size(150, 30),
				TabStop = false,
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
				Text = "Транспонировать",
			};

			_skipEmptyCells.CheckedChanged += SkipEmptyCells_CheckedChanged;
			_transposition.CheckedChanged += Transposition_CheckedChanged;

			moreSelectPanel = new FlowLayoutPanel()
			{
				Dock = DockStyle.Fill,
				FlowDirection = FlowDirection.TopDown,
				WrapContents = true,
			};
			moreSelectPanel.Controls.Add(_skipEmptyCells);
			moreSelectPanel.Controls.Add(_transposition);
			moreGroupBox.Controls.Add(moreSelectPanel);

			additionalMainPanel.Controls.Add(operationsGroupBox, 0, 0);
			additionalMainPanel.Controls.Add(moreGroupBox, 0, 1);


			// Subscribed before SetRadioButton so that any mode it reports already enables or
			// disables the operation group.
			_pasteMacroWpf = new PasteMacroSettings(this);
			_pasteMacroWpf.PasteModeChanged += SwitchingPasteRadioButtons;
			_pasteMacroWpf.SetRadioButton();
			var wpfHost = new ElementHost
			{
				Dock = DockStyle.Fill,
				Child = _pasteMacroWpf,
			};
			wpfHost.Child.PreviewKeyUp += WpfElement_PreviewKeyUp;

			mainPanel.Controls.Add(wpfHost, 0, 0);
            mainPanel.Controls.Add(additionalMainPanel, 1, 0);
			PasteTabPage.Controls.Add(mainPanel);

			// Runs after the handlers are attached, so checking the saved operation and options
			// also forwards them to _pasteMacroWpf.
			BindingPasteData();
		}
		private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
			if (_noneOperationRadioButton.Checked)
				_pasteMacroWpf.SetPasteOperation("none");
			else if (_additionRadioButton.Checked)
				_pasteMacroWpf.SetPasteOperation("addition");
			else if (_subtractionRadioButton.Checked)
				_pasteMacroWpf.SetPasteOperation("subtraction");
			else if (_multiplicationRadioButton.Checked)
				_pasteMacroWpf.SetPasteOperation("multiplication");
			else if (_divisionRadioButton.Checked)
				_pasteMacroWpf.SetPasteOperation("division");
		}
		private void BindingPasteData()
		{
			// An operation string outside these five cases leaves every radio button unchecked,
			// and no operation is sent.
			switch (SettingsManager.PasteOperation)
			{
				case "none":
					_noneOperationRadioButton.Checked = true;
					break;

				case "addition":
					_additionRadioButton.Checked = true;
					break;

				case "subtraction":
					_subtractionRadioButton.Checked = true;
					break;

				case "multiplication":
					_multiplicationRadioButton.Checked = true;
					break;

				case "division":
					_divisionRadioButton.Checked = true;
					break;
			}

			_skipEmptyCells.Checked = SettingsManager.SkipEmptyCells;
			_transposition.Checked = SettingsManager.Transposition;
		}
		private void SkipEmptyCells_CheckedChanged(object sender, EventArgs e)
		{
			_pasteMacroWpf.SetSkipEmptyCells(_skipEmptyCells.Checked);
		}
		private void Transposition_CheckedChanged(object sender, EventArgs e)
		{
			_pasteMacroWpf.SetTransposition(_transposition.Checked);
		}
		/// <summary>
		/// Operations can be chosen only while the paste mode is 1; every other mode disables the
		/// whole group.
		/// </summary>
		private void SwitchingPasteRadioButtons(int mode)
        {
			if (mode == 1)
				operationTableLayout.Enabled = true;
			else
				operationTableLayout.Enabled = false;
		}

		/// <summary>
		/// Fill settings go in the top 30% and axes settings in the bottom 70%, each WPF control
		/// framed by a group box.
		/// </summary>
		private void InitFillAndAxesPage()
        {
			var mainPanel = new TableLayoutPanel()
			{
				Dock = DockStyle.Fill,
				ColumnCount = 1,
				RowCount = 2,
			};
			mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 30));
			mainPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 70));
			mainPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

			_fillGroupBox = new GroupBox()
			{
				Margin = new Padding(10, 10, 10, 10),
				MinimumSize= new Size(250, 100),
				Size = new Size(this.Width - 20, 100),
				TabStop = false,
				Text = "Заливка",
			};
			_axesGroupBox = new GroupBox()
			{
				Margin = new Padding(10, 20, 10, 10),
				MinimumSize = new Size(250, 150),
				Size = new Size(this.Width - 20, 300),
				TabStop = false,
				Text = "Оси",
			};

			_fillMacroWpf = new FillMacroSettings(this);
			var fillWpfHost = new ElementHost
			{
				Dock = DockStyle.Fill,
				Child = _fillMacroWpf,
			};
			// Adding fillWpfHost to _fillGroupBox below moves it out of the tab page again,
			// because a control has a single parent.
			FillAndAxesTabPage.Controls.Add(fillWpfHost);
			fillWpfHost.Child.PreviewKeyUp += WpfElement_PreviewKeyUp;

			_axesMacroWpf = new AxesMacroSettings(this);
			var axesWpfHost = new ElementHost
			{
				Dock = DockStyle.Fill,
				Child = _axesMacroWpf,
			};
			axesWpfHost.Child.PreviewKeyUp += WpfElement_PreviewKeyUp;

			_fillGroupBox.Controls.Add(fillWpfHost);
			_axesGroupBox.Controls.Add(axesWpfHost);

			mainPanel.Controls.Add(_fillGroupBox, 0, 0);
            mainPanel.Controls.Add(_axesGroupBox, 0, 1);
			FillAndAxesTabPage.Controls.Add(mainPanel);
		}

		/// <summary>
		/// The tab page has AutoScroll set in InitializeComponent, so the fixed-height host can be
		/// scrolled.
		/// </summary>
		private void InitHighlightingPage()
		{
			_highlightingCellsWpf = new SettingsHighlightingCellsControl(this);
			var wpfHost = new ElementHost
			{
				Dock = DockStyle.Top,
				Height = 760, // 11 цветов и флажок: вкладка прокручивается
				Child = _highlightingCellsWpf,
			};
			wpfHost.Child.PreviewKeyUp += WpfElement_PreviewKeyUp;
			HighlightingTabPage.Controls.Add(wpfHost);
		}

		/// <summary>
		/// Every WPF control resets its own settings before the single SaveSettings call writes
		/// them. The form then closes when the message box returns OK.
		/// </summary>
		private void ResetButton_Click(object sender, EventArgs e)
		{
			_formatMacroWpf.ResetButton_Click();
			_pasteMacroWpf.ResetButton_Click();
			_fillMacroWpf.ResetButton_Click();
			_axesMacroWpf.ResetButton_Click();
			_highlightingCellsWpf.ResetButton_Click();
			SettingsManager.SaveSettings();

			if(System.Windows.MessageBox.Show("Настройки сброшены к значениям по умолчанию.", "Информация", System.Windows.MessageBoxButton.OK) == System.Windows.MessageBoxResult.OK)
				Close();
		}
		/// <summary>
		/// Same order as reset: each WPF control applies its values, SettingsManager saves them
		/// once, and the form closes after the confirmation box returns OK.
		/// </summary>
		private void AcceptButton_Click(object sender, EventArgs e)
		{
			_formatMacroWpf.ApplyButton_Click();
			_pasteMacroWpf.ApplyButton_Click();
			_fillMacroWpf.ApplyButton_Click();
			_axesMacroWpf.ApplyButton_Click();
			_highlightingCellsWpf.ApplyButton_Click();
			SettingsManager.SaveSettings();

			if (System.Windows.MessageBox.Show("Настройки применены!", "Информация", System.Windows.MessageBoxButton.OK) == System.Windows.MessageBoxResult.OK)
				Close();
		}

		private void WpfElement_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				Close();
			}
		}
		/// <summary>
		/// KeyPreview is set in InitializeComponent, so the form sees Escape before its focused
		/// WinForms control does.
		/// </summary>
		private void Form_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
			{
				Close();
			}
		}

		/// <summary>
		/// Releases components when disposing managed resources, then lets the base form dispose
		/// the rest.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Creates the tab control with its pages in the order Format, Paste, Fill/Axes,
		/// Highlighting, plus the two buttons and their click handlers. AutoScaleDimensions of 192
		/// with Dpi mode declares these sizes for 192 DPI, so WinForms scales them by the current
		/// DPI divided by 192, which is a factor of 0.5 at 96 DPI.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.FormatTabPage = new System.Windows.Forms.TabPage();
			this.PasteTabPage = new System.Windows.Forms.TabPage();
			this.FillAndAxesTabPage = new System.Windows.Forms.TabPage();
			this.HighlightingTabPage = new System.Windows.Forms.TabPage();
			this.AcceptButton = new System.Windows.Forms.Button();
			this.ResetButton = new System.Windows.Forms.Button();
			this.tabControl1.SuspendLayout();
			this.SuspendLayout();
			this.tabControl1.Controls.Add(this.FormatTabPage);
			this.tabControl1.Controls.Add(this.PasteTabPage);
			this.tabControl1.Controls.Add(this.FillAndAxesTabPage);
			this.tabControl1.Controls.Add(this.HighlightingTabPage);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Margin = new System.Windows.Forms.Padding(0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(800, 640);
			this.tabControl1.TabIndex = 0;
			this.tabControl1.TabStop = false;
			this.FormatTabPage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.FormatTabPage.Location = new System.Drawing.Point(8, 44);
			this.FormatTabPage.Margin = new System.Windows.Forms.Padding(5);
			this.FormatTabPage.Name = "FormatTabPage";
			this.FormatTabPage.Size = new System.Drawing.Size(784, 588);
			this.FormatTabPage.TabIndex = 1;
			this.FormatTabPage.Text = "Формат";
			this.FormatTabPage.UseVisualStyleBackColor = true;
			this.PasteTabPage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.PasteTabPage.Location = new System.Drawing.Point(8, 44);
			this.PasteTabPage.Margin = new System.Windows.Forms.Padding(5);
			this.PasteTabPage.Name = "PasteTabPage";
			this.PasteTabPage.Size = new System.Drawing.Size(694, 591);
			this.PasteTabPage.TabIndex = 3;
			this.PasteTabPage.Text = "Вставка";
			this.PasteTabPage.UseVisualStyleBackColor = true;
			this.FillAndAxesTabPage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.FillAndAxesTabPage.Location = new System.Drawing.Point(8, 44);
			this.FillAndAxesTabPage.Margin = new System.Windows.Forms.Padding(5);
			this.FillAndAxesTabPage.Name = "FillAndAxesTabPage";
			this.FillAndAxesTabPage.Size = new System.Drawing.Size(694, 591);
			this.FillAndAxesTabPage.TabIndex = 2;
			this.FillAndAxesTabPage.Text = "Заливка / Оси";
			this.FillAndAxesTabPage.UseVisualStyleBackColor = true;
			this.HighlightingTabPage.AutoScroll = true;
			this.HighlightingTabPage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.HighlightingTabPage.Location = new System.Drawing.Point(8, 44);
			this.HighlightingTabPage.Margin = new System.Windows.Forms.Padding(5);
			this.HighlightingTabPage.Name = "HighlightingTabPage";
			this.HighlightingTabPage.Size = new System.Drawing.Size(694, 591);
			this.HighlightingTabPage.TabIndex = 4;
			this.HighlightingTabPage.Text = "Подсветка";
			this.HighlightingTabPage.UseVisualStyleBackColor = true;
			this.AcceptButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.AcceptButton.AutoSize = true;
			this.AcceptButton.Location = new System.Drawing.Point(501, 586);
			this.AcceptButton.MinimumSize = new System.Drawing.Size(136, 48);
			this.AcceptButton.Name = "AcceptButton";
			this.AcceptButton.Size = new System.Drawing.Size(158, 48);
			this.AcceptButton.TabIndex = 1;
			this.AcceptButton.TabStop = false;
			this.AcceptButton.Text = "Применить";
			this.AcceptButton.UseVisualStyleBackColor = true;
			this.AcceptButton.Click += new System.EventHandler(this.AcceptButton_Click);
			this.ResetButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.ResetButton.AutoSize = true;
			this.ResetButton.Location = new System.Drawing.Point(334, 586);
			this.ResetButton.MinimumSize = new System.Drawing.Size(136, 48);
			this.ResetButton.Name = "ResetButton";
			this.ResetButton.Size = new System.Drawing.Size(136, 48);
			this.ResetButton.TabIndex = 2;
			this.ResetButton.TabStop = false;
			this.ResetButton.Text = "Сбросить";
			this.ResetButton.UseVisualStyleBackColor = true;
			this.ResetButton.Click += new System.EventHandler(this.ResetButton_Click);
			this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(800, 640);
			this.Controls.Add(this.ResetButton);
			this.Controls.Add(this.AcceptButton);
			this.Controls.Add(this.tabControl1);
			this.Font = new System.Drawing.Font("Segoe UI", 8F);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.KeyPreview = true;
			this.Margin = new System.Windows.Forms.Padding(5);
			this.Name = "MacrosSettingsForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Настройки";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_KeyDown);
			this.tabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
