/*
 * Shows the add-in's settings dialog: three tabs for main settings, hotkeys and updates, with
 * shared accept and reset buttons below them. Two WPF controls are hosted inside WinForms element
 * hosts, and the buttons apply, reset or recover their state through methods on those controls.
 * Settings are persisted through SettingsManager. The config buttons copy the settings string
 * between a JSON file and a registry value. The update tab asks ApiClient for a newer version, its
 * description and an installer, and then runs the downloaded file.
 */
namespace BrateLin.Forms
{
    using System;
    using System.Windows.Forms;
    using BrateLin.Controls;
    using BrateLin.Managers;
    using BrateLin.Support;

    public class MainSettingsForm : BaseForm
    {
        #region FormFields
        /// <summary>
        /// Both WPF controls get a reference to this form. They are created once in the constructor
        /// and used by the accept, reset and recovery handlers.
        /// </summary>
        private SettingsShortCutControl shortCutControlWpf;
        private SettingsColorControl colorControlWpf;

        #region Controls
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel rootTableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel mainFormButtonPanel;
        private System.Windows.Forms.TableLayoutPanel mainSettingsTableLayout;
        private System.Windows.Forms.TableLayoutPanel configTableLayout;
        private System.Windows.Forms.TableLayoutPanel updateTabTableLayout;
        private System.Windows.Forms.TableLayoutPanel updateButtonsTableLayout;
        private System.Windows.Forms.Integration.ElementHost shortcutsElementHost;
        private System.Windows.Forms.Integration.ElementHost colorElementHost;
        private System.Windows.Forms.Button resetButton;
        private System.Windows.Forms.Button acceptButton;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage MainSettingsTabPage;
        private System.Windows.Forms.TabPage ShortCutsTabPage;
        private System.Windows.Forms.TabPage UpdateTabPage;
        private System.Windows.Forms.Button loadConfButton;
        private System.Windows.Forms.Button saveConfButton;
        private System.Windows.Forms.Button recoveryButton;
        private System.Windows.Forms.Label confLabel;
        private System.Windows.Forms.Button checkUpdatesButton;
        private System.Windows.Forms.Label currentVersionLabel;
        private System.Windows.Forms.RichTextBox infoRichTextBox;
        private System.Windows.Forms.Button downloadButton;
        private System.Windows.Forms.Button resetAllButton;
        private System.Windows.Forms.LinkLabel linkLabel1;
        #endregion //Controls
        #endregion //FormFields

        public MainSettingsForm()
        {
            // InitializeComponent must run first, because it creates the element hosts that the
            // WPF controls are placed into below.
            this.InitializeComponent();
            this.ScreenLocation(0, 0, 0, 0);

            this.shortCutControlWpf = new SettingsShortCutControl(this);
            this.shortcutsElementHost.Child = this.shortCutControlWpf;
            // The handler is attached to the hosted WPF content, which raises its own WPF key
            // events, so Escape inside it is caught here rather than by Form_KeyDown.
            this.shortcutsElementHost.Child.PreviewKeyUp += this.WpfElement_PreviewKeyUp;

            this.colorControlWpf = new SettingsColorControl(this);
            this.colorElementHost.Child = this.colorControlWpf;
            this.colorElementHost.Child.PreviewKeyUp += this.WpfElement_PreviewKeyUp;

            string version = SettingsManager.Version.Split('+')[0] ?? "0.0.0.0";
            this.currentVersionLabel.Text = $"Текущая версия надстройки: {version}";
            this.infoRichTextBox.Text = "Для проверки наличия новой версии надстройки, нажмите \"Проверить обновления\".";
            // The download button stays hidden until a check finds a described new version. The
            // recovery button stays hidden until the hotkeys tab is selected.
            this.downloadButton.Visible = false;
            this.recoveryButton.Visible = false;
        }

        #region Event Handlers . . .
        /// <summary>
        /// Runs after the constructor, once the control sizes are known, so the heights below can
        /// follow the actual button heights.
        /// </summary>
        private void MainSettingsForm_Load(object sender, EventArgs e)
        {
            if (this.rootTableLayoutPanel.RowStyles.Count >= 2)
            {
                // The bottom row is resized to fit the buttons with 10 pixels to spare; a 48-pixel
                // accept button gives 58, the designer's value.
                this.rootTableLayoutPanel.RowStyles[1] = new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, this.acceptButton.Height + 10);
            }

            this.confLabel.Height = this.saveConfButton.Height;

            this.linkLabel1.Text = "Контакты: mail@box.example.";
            // The link begins after the 10-character prefix and spans 16 characters, so the
            // trailing period stays outside the clickable part.
            this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea(10, 16);
            this.linkLabel1.Height = this.saveConfButton.Height;
            this.linkLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        }

        /// <summary>
        /// Tab indices follow the order in which the pages are added: 0 is main, 1 is hotkeys and 2
        /// is updates. Recovery is shown only on hotkeys. Accept and reset are hidden on updates,
        /// which has its own buttons.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.tabControl1.SelectedIndex == 1)
            {
                this.recoveryButton.Visible = true;
            }
            else
            {
                this.recoveryButton.Visible = false;
            }

            if (this.tabControl1.SelectedIndex == 2)
            {
                this.acceptButton.Visible = false;
                this.resetButton.Visible = false;
            }
            else
            {
                this.acceptButton.Visible = true;
                this.resetButton.Visible = true;
            }
        }

        /// <summary>
        /// The hotkey control validates first, and a false result means two functions share a
        /// combination. In that case it returns before colors are applied or anything is saved, so
        /// a conflicting set never reaches SettingsManager.SaveSettings.
        /// </summary>
        private void acceptButton_Click(object sender, EventArgs e)
        {
            if (!this.shortCutControlWpf.ApplyButton_Click())
            {
                System.Windows.MessageBox.Show("Функции не могут иметь одинаковые сочетания клавиш!", "Информация", System.Windows.MessageBoxButton.OK);
                return;
            }

            this.colorControlWpf.ApplyButton_Click();
            SettingsManager.SaveSettings();

            if (System.Windows.MessageBox.Show("Настройки успешно сохранены!", "Информация", System.Windows.MessageBoxButton.OK) == System.Windows.MessageBoxResult.OK)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Resets only the current tab's control. Tab 0 also saves right away; tab 1 leaves saving
        /// to the hotkey control's own reset. On the updates tab this button is hidden, and any
        /// other index does nothing.
        /// </summary>
        private void resetButton_Click(object sender, EventArgs e)
        {
            switch (this.tabControl1.SelectedIndex)
            {
                case 0:
                    this.colorControlWpf.ResetButton_Click();
                    SettingsManager.SaveSettings();
                    if (System.Windows.MessageBox.Show("Основные настройки были сброшены к значениям по умолчанию!", "Информация", System.Windows.MessageBoxButton.OK) == System.Windows.MessageBoxResult.OK)
                    {
                        this.Close();
                    }

                    break;

                case 1:
                    this.shortCutControlWpf.ResetButton_Click();
                    if (System.Windows.MessageBox.Show("Настройки комбинаций клавиш были сброшены к значениям по умолчанию!", "Информация", System.Windows.MessageBoxButton.OK) == System.Windows.MessageBoxResult.OK)
                    {
                        this.Close();
                    }

                    break;
            }
        }

        /// <summary>
        /// Delegates to the hotkey control and then always confirms; the result of the call is not
        /// checked.
        /// </summary>
        private void recoveryButton_Click(object sender, EventArgs e)
        {
            this.shortCutControlWpf.RecoveryButton_Click();
            System.Windows.MessageBox.Show("Приоритет горячих клавиш был поднят!", "Информация", System.Windows.MessageBoxButton.OK);
        }

        /// <summary>
        /// Exports the stored settings string as it is, with no parsing, from the registry value
        /// named by SettingsManager.RegKeySettings into the chosen file. The key returned by
        /// SettingsManager is disposed by the using block. A null key or a value that is not a
        /// string is reported instead of written.
        /// </summary>
        private void saveConfButton_Click(object sender, EventArgs e)
        {
            using (System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog())
            {
                saveFileDialog.Filter = "JSON files (*.json)|*.json";
                saveFileDialog.Title = "Сохранение конфигурации";
                saveFileDialog.FileName = "BrateLin config";
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string filePath = saveFileDialog.FileName;

                    using (var regKeys = SettingsManager.GetRegistryProgramPath())
                    {
                        if (regKeys == null)
                        {
                            System.Windows.MessageBox.Show("Не удалось получить доступ к реестру.", "Ошибка", System.Windows.MessageBoxButton.OK);
                            return;
                        }

                        var config = regKeys.GetValue(SettingsManager.RegKeySettings) as string;
                        if (config != null)
                        {
                            System.IO.File.WriteAllText(filePath, config);
                            System.Windows.MessageBox.Show("Файл сохранен успешно!", "Успех", System.Windows.MessageBoxButton.OK);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Не удалось найти настройки в реестре.", "Ошибка", System.Windows.MessageBoxButton.OK);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports in the reverse direction: the file text is written to the registry value, and
        /// only then is SettingsManager.LoadSettings called, so the reload reads the new text. File
        /// read failures arrive as IOException and are shown in a message box.
        /// </summary>
        private void loadConfButton_Click(object sender, EventArgs e)
        {
            using (System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog())
            {
                openFileDialog.Filter = "JSON files (*.json)|*.json";
                openFileDialog.Title = "Загрузка конфигурации";
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    string filePath = openFileDialog.FileName;

                    try
                    {
                        string jsonConfig = System.IO.File.ReadAllText(filePath);

                        using (var regKeys = SettingsManager.GetRegistryProgramPath())
                        {
                            if (regKeys == null)
                            {
                                System.Windows.MessageBox.Show("Не удалось получить доступ к реестру.", "Ошибка", System.Windows.MessageBoxButton.OK);
                                return;
                            }

                            regKeys.SetValue(SettingsManager.RegKeySettings, jsonConfig);
                            SettingsManager.LoadSettings();
                            System.Windows.MessageBox.Show("Конфигурация загружена успешно!", "Успех", System.Windows.MessageBoxButton.OK);
                        }
                    }
                    catch (System.IO.IOException ex)
                    {
                        System.Windows.MessageBox.Show("Ошибка при загрузке конфигурации: " + ex.Message, "Ошибка", System.Windows.MessageBoxButton.OK);
                    }
                }
            }
        }

        /// <summary>
        /// A false result from the update check ends the flow with a message that the installed
        /// version is current. On true, the version label and description are fetched. Only when
        /// both are non-blank is the new-version text shown and the download button revealed;
        /// otherwise the box reports the latest version and the button is hidden again.
        /// </summary>
        private async void checkUpdatesButton_Click(object sender, EventArgs e)
        {
            bool isUpToDate = await ApiClient.Update_CheckUpdate();

            if (!isUpToDate)
            {
                this.Invoke((Delegate)new Func<string>(() => this.infoRichTextBox.Text = "У вас установлена актуальная версия"));
                return;
            }

            var (label, text) = await ApiClient.Update_GetVersionDescription();
            if (!string.IsNullOrWhiteSpace(label) && !string.IsNullOrWhiteSpace(text))
            {
                this.Invoke((Delegate)new Action(() =>
                {
                    this.infoRichTextBox.Text = $"Доступна новая версия: {label}.\nЧто нового:\n{text}\nВнимание! Перед установкой новой версии убедитесь, что все файлы были сохранены!";
                    this.downloadButton.Visible = true;
                }));
            }
            else
            {
                this.Invoke((Delegate)new Action(() =>
                {
                    this.infoRichTextBox.Text = "На Вашем устройстве установлена последняя версия надстройки.";
                    this.downloadButton.Visible = false;
                }));
            }
        }

        /// <summary>
        /// A blank path from the download is turned into an exception, so it shares the single
        /// catch that also covers failures in the download and in starting the file.
        /// </summary>
        private async void downloadButton_Click(object sender, EventArgs e)
        {
            try
            {
                string filePath = await ApiClient.Update_DownloadUpdater();
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    throw new Exception("Попробуйте позже");
                }

                System.Diagnostics.Process.Start(filePath);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Ошибка загрузки: {ex.Message}");
            }
        }

        private void resetAllButton_Click(object sender, EventArgs e)
        {
            SettingsManager.ResetAllSettings();
            if (System.Windows.MessageBox.Show("Все настройки были сброшены к значениям по умолчанию!", "Информация", System.Windows.MessageBoxButton.OK) == System.Windows.MessageBoxResult.OK)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Escape inside either hosted WPF control closes the whole form, matching Form_KeyDown for
        /// WinForms controls.
        /// </summary>
        private void WpfElement_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// KeyPreview is set in InitializeComponent, so the form sees Escape before the focused
        /// WinForms child does.
        /// </summary>
        private void Form_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                this.Close();
            }
        }

        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The mailto URI is passed to Process.Start to open a new message. The subject and
                // body are prefilled, and %0D%0A encodes line breaks. If no handler opens it, the
                // exception message is shown.
                System.Diagnostics.Process.Start("mailto:mail@box.example?subject=Вопрос&body=Здравствуйте,%0D%0A%0D%0A");
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Не удалось открыть почтовый клиент: " + ex.Message);
            }
        }

        /// <summary>
        /// Disposes the designer container only for explicit disposal, then lets the base form
        /// release the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion //Event Handlers . . .

        /// <summary>
        /// Builds the layout: a root table with the tab control above the button row, and one table
        /// per tab. Page order here fixes the tab indices used by the handlers. Both element hosts
        /// start with a null Child, which the constructor fills. MinimumSize equals MaximumSize
        /// with a fixed-dialog border, so the window cannot be resized, and scaling is by DPI
        /// against 192-DPI design dimensions.
        /// </summary>
        private void InitializeComponent()
        {
            this.rootTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.mainFormButtonPanel = new System.Windows.Forms.TableLayoutPanel();
            this.resetButton = new System.Windows.Forms.Button();
            this.acceptButton = new System.Windows.Forms.Button();
            this.recoveryButton = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.MainSettingsTabPage = new System.Windows.Forms.TabPage();
            this.mainSettingsTableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.resetAllButton = new System.Windows.Forms.Button();
            this.configTableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.confLabel = new System.Windows.Forms.Label();
            this.loadConfButton = new System.Windows.Forms.Button();
            this.saveConfButton = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.ShortCutsTabPage = new System.Windows.Forms.TabPage();
            this.shortcutsElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.colorElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.UpdateTabPage = new System.Windows.Forms.TabPage();
            this.updateTabTableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.currentVersionLabel = new System.Windows.Forms.Label();
            this.infoRichTextBox = new System.Windows.Forms.RichTextBox();
            this.updateButtonsTableLayout = new System.Windows.Forms.TableLayoutPanel();
            this.checkUpdatesButton = new System.Windows.Forms.Button();
            this.downloadButton = new System.Windows.Forms.Button();
            this.rootTableLayoutPanel.SuspendLayout();
            this.mainFormButtonPanel.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.MainSettingsTabPage.SuspendLayout();
            this.mainSettingsTableLayout.SuspendLayout();
            this.configTableLayout.SuspendLayout();
            this.ShortCutsTabPage.SuspendLayout();
            this.UpdateTabPage.SuspendLayout();
            this.updateTabTableLayout.SuspendLayout();
            this.updateButtonsTableLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // rootTableLayoutPanel
            // 
            this.rootTableLayoutPanel.ColumnCount = 1;
            this.rootTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.rootTableLayoutPanel.Controls.Add(this.tabControl1, 0, 0);
            this.rootTableLayoutPanel.Controls.Add(this.mainFormButtonPanel, 0, 1);
            this.rootTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rootTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.rootTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.rootTableLayoutPanel.Name = "rootTableLayoutPanel";
            this.rootTableLayoutPanel.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.rootTableLayoutPanel.RowCount = 2;
            this.rootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.rootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 58F));
            this.rootTableLayoutPanel.Size = new System.Drawing.Size(592, 520);
            this.rootTableLayoutPanel.TabIndex = 0;
            // 
            // mainFormButtonPanel
            // 
            this.mainFormButtonPanel.ColumnCount = 3;
            this.mainFormButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mainFormButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.mainFormButtonPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.mainFormButtonPanel.Controls.Add(this.recoveryButton, 0, 0);
            this.mainFormButtonPanel.Controls.Add(this.resetButton, 1, 0);
            this.mainFormButtonPanel.Controls.Add(this.acceptButton, 2, 0);
            this.mainFormButtonPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainFormButtonPanel.Location = new System.Drawing.Point(0, 462);
            this.mainFormButtonPanel.Margin = new System.Windows.Forms.Padding(5, 0, 5, 5);
            this.mainFormButtonPanel.Name = "mainFormButtonPanel";
            this.mainFormButtonPanel.RowCount = 1;
            this.mainFormButtonPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainFormButtonPanel.Size = new System.Drawing.Size(592, 58);
            this.mainFormButtonPanel.TabIndex = 0;
            // 
            // resetButton
            // 
            this.resetButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.resetButton.AutoSize = true;
            this.resetButton.Location = new System.Drawing.Point(370, 5);
            this.resetButton.MinimumSize = new System.Drawing.Size(136, 48);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new System.Drawing.Size(136, 48);
            this.resetButton.TabIndex = 3;
            this.resetButton.TabStop = false;
            this.resetButton.Text = "Сбросить";
            this.resetButton.UseVisualStyleBackColor = true;
            this.resetButton.Click += new System.EventHandler(this.resetButton_Click);
            // 
            // acceptButton
            // 
            this.acceptButton.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.acceptButton.AutoSize = true;
            this.acceptButton.Location = new System.Drawing.Point(514, 5);
            this.acceptButton.MinimumSize = new System.Drawing.Size(136, 48);
            this.acceptButton.Name = "acceptButton";
            this.acceptButton.Size = new System.Drawing.Size(158, 48);
            this.acceptButton.TabIndex = 4;
            this.acceptButton.TabStop = false;
            this.acceptButton.Text = "Применить";
            this.acceptButton.UseVisualStyleBackColor = true;
            this.acceptButton.Click += new System.EventHandler(this.acceptButton_Click);
            // 
            // recoveryButton
            // 
            this.recoveryButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.recoveryButton.AutoSize = true;
            this.recoveryButton.Location = new System.Drawing.Point(3, 5);
            this.recoveryButton.MinimumSize = new System.Drawing.Size(208, 48);
            this.recoveryButton.Name = "recoveryButton";
            this.recoveryButton.Size = new System.Drawing.Size(222, 48);
            this.recoveryButton.TabIndex = 6;
            this.recoveryButton.TabStop = false;
            this.recoveryButton.Text = "Поднять приоритет";
            this.recoveryButton.UseVisualStyleBackColor = true;
            this.recoveryButton.Click += new System.EventHandler(this.recoveryButton_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.MainSettingsTabPage);
            this.tabControl1.Controls.Add(this.ShortCutsTabPage);
            this.tabControl1.Controls.Add(this.UpdateTabPage);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 5);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(592, 457);
            this.tabControl1.TabIndex = 5;
            this.tabControl1.TabStop = false;
            this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
            // 
            // MainSettingsTabPage
            // 
            this.MainSettingsTabPage.BorderStyle = BorderStyle.FixedSingle;
            this.MainSettingsTabPage.Controls.Add(this.mainSettingsTableLayout);
            this.MainSettingsTabPage.Location = new System.Drawing.Point(8, 44);
            this.MainSettingsTabPage.Margin = new System.Windows.Forms.Padding(5);
            this.MainSettingsTabPage.Name = "MainSettingsTabPage";
            this.MainSettingsTabPage.Size = new System.Drawing.Size(576, 405);
            this.MainSettingsTabPage.TabIndex = 0;
            this.MainSettingsTabPage.Text = "Основные";
            this.MainSettingsTabPage.UseVisualStyleBackColor = true;
            // 
            // mainSettingsTableLayout
            // 
            this.mainSettingsTableLayout.ColumnCount = 1;
            this.mainSettingsTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mainSettingsTableLayout.Controls.Add(this.resetAllButton, 0, 0);
            this.mainSettingsTableLayout.Controls.Add(this.configTableLayout, 0, 1);
            this.mainSettingsTableLayout.Controls.Add(this.linkLabel1, 0, 2);
            this.mainSettingsTableLayout.Controls.Add(this.colorElementHost, 0, 3);
            this.mainSettingsTableLayout.AutoScroll = true;
            this.mainSettingsTableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mainSettingsTableLayout.Location = new System.Drawing.Point(0, 0);
            this.mainSettingsTableLayout.Margin = new System.Windows.Forms.Padding(5);
            this.mainSettingsTableLayout.Name = "mainSettingsTableLayout";
            this.mainSettingsTableLayout.RowCount = 4;
            this.mainSettingsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.mainSettingsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.mainSettingsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.mainSettingsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.mainSettingsTableLayout.Size = new System.Drawing.Size(574, 403);
            this.mainSettingsTableLayout.TabIndex = 0;
            // 
            // resetAllButton
            // 
            this.resetAllButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.resetAllButton.Location = new System.Drawing.Point(106, 3);
            this.resetAllButton.Margin = new System.Windows.Forms.Padding(5);
            this.resetAllButton.Name = "resetAllButton";
            this.resetAllButton.Size = new System.Drawing.Size(362, 48);
            this.resetAllButton.TabIndex = 3;
            this.resetAllButton.TabStop = false;
            this.resetAllButton.Text = "Сбросить все настройки";
            this.resetAllButton.UseVisualStyleBackColor = true;
            this.resetAllButton.Click += new System.EventHandler(this.resetAllButton_Click);
            // 
            // configTableLayout
            // 
            this.configTableLayout.AutoSize = true;
            this.configTableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.configTableLayout.ColumnCount = 2;
            this.configTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.configTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize));
            this.configTableLayout.Controls.Add(this.confLabel, 0, 0);
            this.configTableLayout.Controls.Add(this.loadConfButton, 0, 1);
            this.configTableLayout.Controls.Add(this.saveConfButton, 1, 1);
            this.configTableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.configTableLayout.Location = new System.Drawing.Point(3, 59);
            this.configTableLayout.Name = "configTableLayout";
            this.configTableLayout.RowCount = 2;
            this.configTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.configTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.configTableLayout.Size = new System.Drawing.Size(568, 118);
            this.configTableLayout.TabIndex = 0;
            // 
            // confLabel
            // 
            this.confLabel.AutoSize = true;
            this.confLabel.Location = new System.Drawing.Point(3, 0);
            this.confLabel.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.confLabel.Name = "confLabel";
            this.confLabel.Size = new System.Drawing.Size(165, 30);
            this.confLabel.TabIndex = 2;
            this.confLabel.Text = "Конфигурация:";
            this.confLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // loadConfButton
            // 
            this.loadConfButton.AutoSize = true;
            this.loadConfButton.Location = new System.Drawing.Point(3, 33);
            this.loadConfButton.Name = "loadConfButton";
            this.loadConfButton.Size = new System.Drawing.Size(195, 56);
            this.loadConfButton.TabIndex = 1;
            this.loadConfButton.TabStop = false;
            this.loadConfButton.Text = "Загрузить";
            this.loadConfButton.UseVisualStyleBackColor = true;
            this.loadConfButton.Click += new System.EventHandler(this.loadConfButton_Click);
            // 
            // saveConfButton
            // 
            this.saveConfButton.AutoSize = true;
            this.saveConfButton.Location = new System.Drawing.Point(204, 33);
            this.saveConfButton.MinimumSize = new System.Drawing.Size(136, 48);
            this.saveConfButton.Name = "saveConfButton";
            this.saveConfButton.Size = new System.Drawing.Size(206, 56);
            this.saveConfButton.TabIndex = 0;
            this.saveConfButton.TabStop = false;
            this.saveConfButton.Text = "Сохранить";
            this.saveConfButton.UseVisualStyleBackColor = true;
            this.saveConfButton.Click += new System.EventHandler(this.saveConfButton_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoSize = true;
            this.linkLabel1.Location = new System.Drawing.Point(3, 180);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(109, 30);
            this.linkLabel1.TabIndex = 4;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "linkLabel1";
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // colorElementHost
            // 
            this.colorElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.colorElementHost.Location = new System.Drawing.Point(3, 213);
            this.colorElementHost.Name = "colorElementHost";
            this.colorElementHost.Size = new System.Drawing.Size(548, 370);
            this.colorElementHost.TabIndex = 5;
            this.colorElementHost.Text = "colorElementHost";
            this.colorElementHost.Child = null;
            // 
            // ShortCutsTabPage
            // 
            this.ShortCutsTabPage.BorderStyle = BorderStyle.FixedSingle;
            this.ShortCutsTabPage.Controls.Add(this.shortcutsElementHost);
            this.ShortCutsTabPage.Location = new System.Drawing.Point(8, 44);

            this.ShortCutsTabPage.Margin = new System.Windows.Forms.Padding(5);
            this.ShortCutsTabPage.Name = "ShortCutsTabPage";
            this.ShortCutsTabPage.Size = new System.Drawing.Size(576, 405);
            this.ShortCutsTabPage.TabIndex = 1;
            this.ShortCutsTabPage.Text = "Горячие клавиши";
            this.ShortCutsTabPage.UseVisualStyleBackColor = true;
            // 
            // shortcutsElementHost
            // 
            this.shortcutsElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.shortcutsElementHost.Location = new System.Drawing.Point(0, 0);
            this.shortcutsElementHost.Name = "shortcutsElementHost";
            this.shortcutsElementHost.Size = new System.Drawing.Size(574, 403);
            this.shortcutsElementHost.TabIndex = 0;
            this.shortcutsElementHost.Text = "shortcutsElementHost";
            this.shortcutsElementHost.Child = null;
            // 
            // UpdateTabPage
            // 
            this.UpdateTabPage.BorderStyle = BorderStyle.FixedSingle;
            this.UpdateTabPage.Controls.Add(this.updateTabTableLayout);
            this.UpdateTabPage.Location = new System.Drawing.Point(8, 44);
            this.UpdateTabPage.Margin = new System.Windows.Forms.Padding(5);
            this.UpdateTabPage.Name = "UpdateTabPage";
            this.UpdateTabPage.Size = new System.Drawing.Size(576, 405);
            this.UpdateTabPage.TabIndex = 2;
            this.UpdateTabPage.Text = "Обновления";
            this.UpdateTabPage.UseVisualStyleBackColor = true;
            // 
            // updateTabTableLayout
            // 
            this.updateTabTableLayout.ColumnCount = 1;
            this.updateTabTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.updateTabTableLayout.Controls.Add(this.currentVersionLabel, 0, 0);
            this.updateTabTableLayout.Controls.Add(this.infoRichTextBox, 0, 1);
            this.updateTabTableLayout.Controls.Add(this.updateButtonsTableLayout, 0, 2);
            this.updateTabTableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.updateTabTableLayout.Location = new System.Drawing.Point(0, 0);
            this.updateTabTableLayout.Margin = new System.Windows.Forms.Padding(5);
            this.updateTabTableLayout.Name = "updateTabTableLayout";
            this.updateTabTableLayout.RowCount = 3;
            this.updateTabTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.updateTabTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.updateTabTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.updateTabTableLayout.Size = new System.Drawing.Size(574, 403);
            this.updateTabTableLayout.TabIndex = 0;
            // 
            // currentVersionLabel
            // 
            this.currentVersionLabel.AutoSize = true;
            this.currentVersionLabel.Location = new System.Drawing.Point(5, 5);
            this.currentVersionLabel.Margin = new System.Windows.Forms.Padding(5, 5, 5, 0);
            this.currentVersionLabel.Name = "currentVersionLabel";
            this.currentVersionLabel.Size = new System.Drawing.Size(181, 30);
            this.currentVersionLabel.TabIndex = 0;
            this.currentVersionLabel.Text = "Текущая версия:";
            // 
            // infoRichTextBox
            // 
            this.infoRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.infoRichTextBox.Location = new System.Drawing.Point(5, 40);
            this.infoRichTextBox.Margin = new System.Windows.Forms.Padding(5);
            this.infoRichTextBox.Name = "infoRichTextBox";
            this.infoRichTextBox.ReadOnly = true;
            this.infoRichTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.infoRichTextBox.Size = new System.Drawing.Size(564, 285);
            this.infoRichTextBox.TabIndex = 3;
            this.infoRichTextBox.TabStop = false;
            this.infoRichTextBox.Text = "";
            this.infoRichTextBox.WordWrap = true;
            // 
            // updateButtonsTableLayout
            // 
            this.updateButtonsTableLayout.AutoSize = true;
            this.updateButtonsTableLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.updateButtonsTableLayout.ColumnCount = 2;
            this.updateButtonsTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.updateButtonsTableLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.updateButtonsTableLayout.Controls.Add(this.checkUpdatesButton, 0, 0);
            this.updateButtonsTableLayout.Controls.Add(this.downloadButton, 1, 0);
            this.updateButtonsTableLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.updateButtonsTableLayout.Location = new System.Drawing.Point(5, 330);
            this.updateButtonsTableLayout.Margin = new System.Windows.Forms.Padding(5, 0, 5, 5);
            this.updateButtonsTableLayout.Name = "updateButtonsTableLayout";
            this.updateButtonsTableLayout.RowCount = 1;
            this.updateButtonsTableLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 52F));
            this.updateButtonsTableLayout.Size = new System.Drawing.Size(564, 52);
            this.updateButtonsTableLayout.TabIndex = 0;
            // 
            // checkUpdatesButton
            // 
            this.checkUpdatesButton.AutoSize = false;
            this.checkUpdatesButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkUpdatesButton.Location = new System.Drawing.Point(3, 3);
            this.checkUpdatesButton.Margin = new System.Windows.Forms.Padding(3, 3, 4, 3);
            this.checkUpdatesButton.MinimumSize = new System.Drawing.Size(160, 48);
            this.checkUpdatesButton.Name = "checkUpdatesButton";
            this.checkUpdatesButton.Size = new System.Drawing.Size(275, 48);
            this.checkUpdatesButton.TabIndex = 1;
            this.checkUpdatesButton.TabStop = false;
            this.checkUpdatesButton.Text = "Проверить обновления";
            this.checkUpdatesButton.UseVisualStyleBackColor = true;
            this.checkUpdatesButton.Click += new System.EventHandler(this.checkUpdatesButton_Click);
            // 
            // downloadButton
            // 
            this.downloadButton.AutoSize = false;
            this.downloadButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.downloadButton.Location = new System.Drawing.Point(285, 3);
            this.downloadButton.Margin = new System.Windows.Forms.Padding(4, 3, 3, 3);
            this.downloadButton.MinimumSize = new System.Drawing.Size(160, 48);
            this.downloadButton.Name = "downloadButton";
            this.downloadButton.Size = new System.Drawing.Size(276, 48);
            this.downloadButton.TabIndex = 2;
            this.downloadButton.TabStop = false;
            this.downloadButton.Text = "Загрузить";
            this.downloadButton.UseVisualStyleBackColor = true;
            this.downloadButton.Click += new System.EventHandler(this.downloadButton_Click);
            // 
            // MainSettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(592, 520);
            this.Controls.Add(this.rootTableLayoutPanel);
            this.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(5);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(622, 595);
            this.MinimizeBox = false;
            this.MinimumSize = this.MaximumSize;
            this.Name = "MainSettingsForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Настройки";
            this.Load += new System.EventHandler(this.MainSettingsForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Form_KeyDown);
            this.rootTableLayoutPanel.ResumeLayout(false);
            this.mainFormButtonPanel.ResumeLayout(false);
            this.mainFormButtonPanel.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.MainSettingsTabPage.ResumeLayout(false);
            this.mainSettingsTableLayout.ResumeLayout(false);
            this.mainSettingsTableLayout.PerformLayout();
            this.configTableLayout.ResumeLayout(false);
            this.configTableLayout.PerformLayout();
            this.ShortCutsTabPage.ResumeLayout(false);
            this.UpdateTabPage.ResumeLayout(false);
            this.updateTabTableLayout.ResumeLayout(false);
            this.updateTabTableLayout.PerformLayout();
            this.updateButtonsTableLayout.ResumeLayout(false);
            this.updateButtonsTableLayout.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
