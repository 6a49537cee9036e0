/*
 * Builds a floating Excel toolbar hosted in a task pane docked at the bottom of the window, plus
 * one ribbon button that opens it, and routes each toolbar click to the current cell selection or
 * to a built-in Excel command. The constructor subscribes to the add-in module's lifecycle events,
 * and initialization then hooks workbook-creation, workbook-open and command-bar-update events.
 * After a user-started session reaches startup complete on a supported Excel version, the first
 * new or opened workbook restores the pane's saved visibility. Later, the ribbon button shows the
 * pane and hides the ribbon. GetToolbarControls assembles the control tree whose handlers change
 * the selection's number format, font, colors or run dialogs, and CommandBarsUpdate refreshes
 * those controls while the pane is visible.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using AddinExpress.XL;
using DevExpress.UserSkins;
using DevExpress.Skins;

#endregion

namespace AddinExpress.AddIns.xlSmartToolbar
{
    /// <summary>
    /// Implements the shared IModule contract, so the main module calls its ribbon and command bar
    /// builders. It keeps one static reference to itself, which later handlers and other classes
    /// reach through GetInstance.
    /// </summary>
    internal class AddinManager : AddinExpress.AddIns.Common.IModule
    {
        #region Singleton implementation

        /// <summary>
        /// Assigned by the constructor and only read by GetInstance, so it is null until an
        /// AddinManager is built, and each new construction replaces the previous reference.
        /// </summary>
        private static AddinManager instance;

        #endregion

        #region Fields

        //  Add-in module instance
        private ADXAddinModule module;
        //  Main events
        private ADXExcelAppEvents events;
        //  For ribbon groups and buttons icons
        private ImageList imageList32, imageList48;
        // Show TaskPane after open a document
        private bool showTaskPaneAfterOpen;
        //  Ribbon group
        private ADXRibbonGroup ribbonGroup;
        //  Ribbon tab
        private ADXRibbonTab ribbonTab;
        //  Ribbon buttons
        private ADXRibbonButton ribbonButton;
        //  Ensure that the ribbon button is created once
        private bool ribbonCreated;

        #endregion

        #region Module initialization

        /// <summary>
        /// Takes the host module and the Excel application events from mainModule before
        /// subscribing anything. Both fields must be set before the AddinInitialize handler runs,
        /// because that handler subscribes through them.
        /// </summary>
        internal AddinManager(Common.IMainModule mainModule)
        {
            // Published first, so GetInstance already returns this object by the time any of the
            // subscribed module events fire.
            instance = this;
            // Stored rather than fetched again later; onAddinInitialize and the Events property
            // both use this same event source.
            events = mainModule.GetEvents();
            // The module supplies the host application, start mode, component container and native
            // window handle that later methods read.
            module = mainModule.Instance;
            // module events
            module.AddinInitialize += new ADXEvents_EventHandler(onAddinInitialize);
            // Startup complete decides whether the first workbook should restore the pane, so it
            // must be subscribed before the host finishes loading.
            module.AddinStartupComplete += new ADXEvents_EventHandler(onAddinStartupComplete);
            // On finalize the shared task pane manager is disposed, ending the pane's lifetime
            // with the add-in's.
            module.AddinFinalize += new ADXEvents_EventHandler(onAddinFinalize);
            // Lets another part of the program trigger an Excel command by posting a message to
            // the module, as handled in onSendMessage.
            module.OnSendMessage += new ADXSendMessage_EventHandler(onSendMessage);
            // Registers the assembly that contains the ABSkin2015 type with the default DevExpress
            // skin manager, so DevExpress controls created afterwards can use the skins it holds.
            SkinManager.Default.RegisterAssembly(typeof(ABSkin2015).Assembly);
        }

        #endregion

        #region Module events

        /// <summary>
        /// Hooks the workbook, selection and command bar events once the host has connected.
        /// </summary>
        void onAddinInitialize(object sender, EventArgs e)
        {
            // NewWorkbook and WorkbookOpen share the same logic: whichever fires first consumes
            // the one-time pane restore, and both try to hide the ribbon on every call.
            events.NewWorkbook += onNewWorkbook;
            events.WorkbookOpen += onWorkbookOpen;
            // Subscribed here although its handler currently performs no work on selection
            // changes.
            events.SheetSelectionChange += onSheetSelectionChange;
            // CommandBarsUpdate is the trigger for refreshing the enabled and pressed states of
            // the toolbar controls through onCommandBarsUpdate.
            module.CommandBarsUpdate += onCommandBarsUpdate;
        }

        /// <summary>
        /// Reacts only to message 2079 and ignores every other message. For that message, WParam
        /// must point to a null-terminated native string that names an Excel control, and this
        /// handler takes ownership of that memory, so the sender must allocate it in a way that
        /// Marshal.FreeHGlobal can release.
        /// </summary>
        void onSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            // Messages other than 2079 leave WParam untouched, so memory sent with them stays
            // owned by the sender.
            if (e.Message == 2079)
            {
                try
                {
                    // PtrToStringAuto copies the native characters into a managed string, so
                    // freeing the pointer afterwards does not affect s.
                    string s = System.Runtime.InteropServices.Marshal.PtrToStringAuto(e.WParam);
                    // Failures from reading the string or clicking the control are swallowed by
                    // the empty catch below, and the pointer is still freed.
                    MSOUtils.Click(s);
                }
                catch (Exception) { } // ignore any exceptions
                finally
                {
                    // The zero check keeps FreeHGlobal from being called on a null pointer when
                    // the sender passed no string; a non-zero pointer is freed whether or not the
                    // click succeeded.
                    if (e.WParam != IntPtr.Zero)
                    {
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(e.WParam);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whatever the most recent constructor stored, or null if none has run yet.
        /// </summary>
        internal static AddinManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Shows the about form only when the add-in was loaded in the Application start mode; in
        /// any other start mode the call does nothing.
        /// </summary>
        private void showHelp()
        {
            if (module.StartMode == ADXStartMode.Application)
            {
                // The thread info object is disposed as soon as ShowAboutForm returns.
                using (Common.AdxThreadInfo adxThreadInfo = new AddinExpress.AddIns.Common.AdxThreadInfo(Consts.GetThreadInfoProperties()))
                    adxThreadInfo.ShowAboutForm(false);
            }
        }

        /// <summary>
        /// Builds the number-format popup used by the format drop-down in GetToolbarControls. Every
        /// button shares onFormatButtonClicked, and its Tag carries the Excel NumberFormat string
        /// to apply to the selection. The only exception is the last button, whose Tag is the
        /// control id that opens Excel's format dialog instead. Buttons appear in the order they
        /// are added: General to Long Date, a separator, Time to Text, a long separator, then the
        /// dialog entry.
        /// </summary>
        private static ToolbarPopup getCellFormatPopupButtons()
        {
            ToolbarPopup toolbarPopup = new ToolbarPopup();
            ToolbarButton onGeneralFormatButton = new ToolbarButton();
            // Images.general and its siblings are embedded resources, while the dialog button
            // below takes its image from Excel by control id.
            onGeneralFormatButton.Image = Images.general;
            onGeneralFormatButton.Text = "General";
            onGeneralFormatButton.Click += onFormatButtonClicked;
            // ScreenTip repeats the English caption; unlike the dialog entry, these captions are
            // not localized.
            onGeneralFormatButton.ScreenTip = onGeneralFormatButton.Text;
            // Excel's named General format, which removes any explicit number format so the cell
            // shows values as entered.
            onGeneralFormatButton.Tag = "General";
            toolbarPopup.PopupControls.Add(onGeneralFormatButton);

            ToolbarButton onNumberFormatButton = new ToolbarButton();
            onNumberFormatButton.Image = Images.number;
            onNumberFormatButton.Text = "Number";
            onNumberFormatButton.Click += onFormatButtonClicked;
            onNumberFormatButton.ScreenTip = onNumberFormatButton.Text;
            // Two fixed decimals, so 3.14159 displays as 3.14 and 2 displays as 2.00.
            onNumberFormatButton.Tag = "0.00";
            toolbarPopup.PopupControls.Add(onNumberFormatButton);

            ToolbarButton onCurrencyFormatButton = new ToolbarButton();
            onCurrencyFormatButton.Image = Images.currency;
            onCurrencyFormatButton.Text = "Currency";
            onCurrencyFormatButton.Click += onFormatButtonClicked;
            onCurrencyFormatButton.ScreenTip = onCurrencyFormatButton.Text;
            // Thousands separator, two decimals and a literal trailing dollar sign, so 1234.5
            // displays as 1,234.50 $.
            onCurrencyFormatButton.Tag = "#,##0.00 $";
            toolbarPopup.PopupControls.Add(onCurrencyFormatButton);

            ToolbarButton onAccountingFormatButton = new ToolbarButton();
            onAccountingFormatButton.Image = Images.accounting;
            onAccountingFormatButton.Text = "Accounting";
            // Four sections separated by semicolons apply to positive, negative, zero and text
            // values in that order, so -5 displays in parentheses and zero displays as a dash.
            onAccountingFormatButton.Tag = "_($* #,##0.00_);_($* (#,##0.00);_($* \"-\"??_);_(@_)";
            onAccountingFormatButton.Click += onFormatButtonClicked;
            onAccountingFormatButton.ScreenTip = onAccountingFormatButton.Text;
            toolbarPopup.PopupControls.Add(onAccountingFormatButton);

            ToolbarButton onShortDateFormatButton = new ToolbarButton();
            onShortDateFormatButton.Image = Images.short_date;
            onShortDateFormatButton.Text = "Short Date";
            // Month, day, and a four-digit year separated by slashes, with no leading zeros on
            // month or day.
            onShortDateFormatButton.Tag = "m/d/yyyy";
            onShortDateFormatButton.Click += onFormatButtonClicked;
            onShortDateFormatButton.ScreenTip = onShortDateFormatButton.Text;
            toolbarPopup.PopupControls.Add(onShortDateFormatButton);

            ToolbarButton onLongDateFormatButton = new ToolbarButton();
            onLongDateFormatButton.Image = Images.long_date;
            onLongDateFormatButton.Text = "Long Date";
            onLongDateFormatButton.Tag = "[$-F800]dddd, mmmm dd, yyyy";
            onLongDateFormatButton.Click += onFormatButtonClicked;
            onLongDateFormatButton.ScreenTip = onLongDateFormatButton.Text;
            toolbarPopup.PopupControls.Add(onLongDateFormatButton);
            // The separator only splits the visual grouping; onFormatButtonClicked never sees it
            // because it has no Click subscription.
            ToolbarSeparator sep1 = new ToolbarSeparator();
            toolbarPopup.PopupControls.Add(sep1);

            ToolbarButton onTimeFormatButton = new ToolbarButton();
            onTimeFormatButton.Image = Images.time;
            onTimeFormatButton.Text = "Time";
            onTimeFormatButton.Tag = "[$-F400]h:mm:ss AM/PM";
            onTimeFormatButton.Click += onFormatButtonClicked;
            onTimeFormatButton.ScreenTip = onTimeFormatButton.Text;
            toolbarPopup.PopupControls.Add(onTimeFormatButton);

            ToolbarButton onPercentageFormatButton = new ToolbarButton();
            onPercentageFormatButton.Image = Images.percentage;
            onPercentageFormatButton.Text = "Percentage";
            // The percent sign multiplies the value by 100 for display, so 0.125 shows as 12.50%.
            onPercentageFormatButton.Tag = "0.00%";
            onPercentageFormatButton.Click += onFormatButtonClicked;
            onPercentageFormatButton.ScreenTip = onPercentageFormatButton.Text;
            toolbarPopup.PopupControls.Add(onPercentageFormatButton);

            ToolbarButton onFractionFormatButton = new ToolbarButton();
            onFractionFormatButton.Image = Images.fraction;
            onFractionFormatButton.Text = "Fraction";
            // Single-digit denominators, so 0.5 shows as 1/2 and 1.25 shows as 1 1/4.
            onFractionFormatButton.Tag = "# ?/?";
            onFractionFormatButton.Click += onFormatButtonClicked;
            onFractionFormatButton.ScreenTip = onFractionFormatButton.Text;
            toolbarPopup.PopupControls.Add(onFractionFormatButton);

            ToolbarButton onScientificFormatButton = new ToolbarButton();
            onScientificFormatButton.Image = Images.scientific;
            onScientificFormatButton.Text = "Scientific";
            // Scientific notation with two decimals, so 12345 shows as 1.23E+04.
            onScientificFormatButton.Tag = "0.00E+00";
            onScientificFormatButton.Click += onFormatButtonClicked;
            onScientificFormatButton.ScreenTip = onScientificFormatButton.Text;
            toolbarPopup.PopupControls.Add(onScientificFormatButton);


            ToolbarButton onTextFormatButton = new ToolbarButton();
            onTextFormatButton.Image = Images.text;
            onTextFormatButton.Text = "Text";
            // The @ format makes Excel treat the cells as text, so entries keep the form in which
            // they are typed.
            onTextFormatButton.Tag = "@";
            onTextFormatButton.Click += onFormatButtonClicked;
            onTextFormatButton.ScreenTip = onTextFormatButton.Text;
            toolbarPopup.PopupControls.Add(onTextFormatButton);
            // A long separator, rather than the short one, marks off the dialog entry from the
            // format choices.
            toolbarPopup.PopupControls.Add(new ToolbarLongSeparator());

            ToolbarButton onMoreFormatsButton = new ToolbarButton();
            // ShowText is set on this entry so its localized label is displayed next to the image
            // taken from Excel.
            onMoreFormatsButton.ShowText = true;
            // The image is looked up from Excel's own FormatCellsNumberDialog control at
            // Consts.ToolbarImageSize, so it matches the host's icon.
            onMoreFormatsButton.Image = MSOUtils.GetImage("FormatCellsNumberDialog", Consts.ToolbarImageSize);
            onMoreFormatsButton.Text = Localization.ui.buttonMoreFormatsTitle;
            // This Tag must stay identical to the string compared first in onFormatButtonClicked;
            // otherwise the handler would try to use it as a number format.
            onMoreFormatsButton.Tag = "FormatCellsNumberDialog";
            onMoreFormatsButton.Click += onFormatButtonClicked;
            onMoreFormatsButton.ScreenTip = onMoreFormatsButton.Text;
            toolbarPopup.PopupControls.Add(onMoreFormatsButton);

            return toolbarPopup;
        }

        /// <summary>
        /// Builds the three-entry popup for the help drop-down. The Tag strings About, Help and
        /// Support are compared with exact, case-sensitive equality in onHelpAboutButtonClicked, so
        /// a changed Tag makes its button do nothing.
        /// </summary>
        private static ToolbarPopup getHelpAboutPopupButtons()
        {
            ToolbarPopup toolbarPopup = new ToolbarPopup();
            ToolbarButton onToolbarButtonAbout = new ToolbarButton();
            onToolbarButtonAbout.Image = Images.about;
            onToolbarButtonAbout.Text = Localization.ui.buttonAboutTitle;
            onToolbarButtonAbout.Click += onHelpAboutButtonClicked;
            onToolbarButtonAbout.ScreenTip = Localization.ui.buttonAboutScreenTip;
            onToolbarButtonAbout.SuperTip = Localization.ui.buttonAboutSuperTip;
            // Clicking About opens the free-version about form, not the form used by showHelp.
            onToolbarButtonAbout.Tag = "About";
            toolbarPopup.PopupControls.Add(onToolbarButtonAbout);
            ToolbarButton onToolbarButtonHelp = new ToolbarButton();
            onToolbarButtonHelp.Image = Images.help;
            onToolbarButtonHelp.Text = Localization.ui.buttonHelpTitle;
            onToolbarButtonHelp.Click += onHelpAboutButtonClicked;
            onToolbarButtonHelp.ScreenTip = Localization.ui.buttonHelpScreenTip;
            onToolbarButtonHelp.SuperTip = Localization.ui.buttonHelpSuperTip;
            onToolbarButtonHelp.Tag = "Help";
            toolbarPopup.PopupControls.Add(onToolbarButtonHelp);
            ToolbarButton onToolbarButtonSupport = new ToolbarButton();
            onToolbarButtonSupport.Image = Images.support;
            onToolbarButtonSupport.Text = Localization.ui.buttonSupportTitle;
            onToolbarButtonSupport.Click += onHelpAboutButtonClicked;
            onToolbarButtonSupport.ScreenTip = Localization.ui.buttonSupportScreenTip;
            onToolbarButtonSupport.SuperTip = Localization.ui.buttonSupportSuperTip;
            onToolbarButtonSupport.Tag = "Support";
            toolbarPopup.PopupControls.Add(onToolbarButtonSupport);

            return toolbarPopup;
        }

        /// <summary>
        /// Assembles the top-level controls of the task pane from left to right, with a
        /// ToolbarSeparator between groups. Most entries are drop-downs whose popup holds related
        /// Excel commands created from control ids through one shared CommandBars object. Any
        /// exception during construction is swallowed and null is returned instead of a partial
        /// list, so callers must accept null.
        /// </summary>
        public static System.Collections.Generic.List<ToolbarControl> GetToolbarControls()
        {
            // Starts as null so the finally block can tell whether the CommandBars property read
            // succeeded before releasing it.
            Microsoft.Office.Core.CommandBars cmdBars = null;
            try
            {
                // A single CommandBars reference serves every control built below and is released
                // once in finally after the list is returned.
                cmdBars = MSOUtils.ExcelApp.CommandBars;
                System.Collections.Generic.List<ToolbarControl> controls = new System.Collections.Generic.List<ToolbarControl>();
                ToolbarPopup pastePopup = new ToolbarPopup();
                ToolbarButton pastePopupButton = new ToolbarButton(cmdBars, "Paste");
                pastePopupButton.SuperTip = Localization.ui.buttonPasteSuperTip;
                pastePopup.PopupControls.Add(pastePopupButton);
                ToolbarButton cutPopupButton = new ToolbarButton(cmdBars, "Cut");
                cutPopupButton.SuperTip = Localization.ui.buttonCutSuperTip;
                pastePopup.PopupControls.Add(cutPopupButton);
                ToolbarButton copyPopupButton = new ToolbarButton(cmdBars, "Copy");
                copyPopupButton.SuperTip = Localization.ui.buttonCopySuperTip;
                pastePopup.PopupControls.Add(copyPopupButton);
                // The drop-down's own action uses the Paste command id, while its popup offers
                // Paste, Cut and Copy.
                ToolbarDropDown pasteDropDown = new ToolbarDropDown(cmdBars, "Paste", pastePopup);
                pasteDropDown.AllowDisabled = false;
                pasteDropDown.ScreenTip = Localization.ui.dropDownPasteScreenTip;
                pasteDropDown.SuperTip = Localization.ui.dropDownPasteSuperTip;
                controls.Add(pasteDropDown);
                ToolbarButton formatPainterButton = new ToolbarButton(cmdBars, "FormatPainter");
                formatPainterButton.SuperTip = Localization.ui.buttonFormatPainterSuperTip;
                controls.Add(formatPainterButton);
                controls.Add(new ToolbarSeparator());
                ToolbarPopup fontPopup = new ToolbarPopup();
                // The font name and size boxes are custom controls raising their own events; the
                // handlers apply the chosen value to the current selection.
                ToolbarFontDropDown fontBox = new ToolbarFontDropDown();
                fontBox.SelectedFontNameChanged += onSelectedFontChanged;
                fontBox.ScreenTip = Localization.ui.fontDropDownScreenTip;
                fontBox.SuperTip = Localization.ui.fontDropDownSuperTip;
                fontPopup.PopupControls.Add(fontBox);
                ToolbarFontSizeDropDown fontSizeBox = new ToolbarFontSizeDropDown();
                fontSizeBox.FontSizeChanged += onFontSizeChanged;
                fontSizeBox.ScreenTip = Localization.ui.fontSizeDropDownScreenTip;
                fontSizeBox.SuperTip = Localization.ui.fontSizeDropDownSuperTip;
                fontPopup.PopupControls.Add(fontSizeBox);
                fontPopup.PopupControls.Add(new ToolbarLongSeparator());
                ToolbarButton boldButton = new ToolbarButton(cmdBars, "Bold", true);
                fontPopup.PopupControls.Add(boldButton);
                ToolbarButton italicButton = new ToolbarButton(cmdBars, "Italic", true);
                fontPopup.PopupControls.Add(italicButton);
                ToolbarButton underlineButton = new ToolbarButton(cmdBars, "Underline", true);
                fontPopup.PopupControls.Add(underlineButton);
                // Fill and text color pickers start from the colors saved in settings, and
                // onColorButtonClicked saves each new choice, so the last colors carry over to the
                // next session.
                ToolbarColorButton fillColorPickerButton = new ToolbarColorButton(cmdBars, "CellFillColorPicker");
                // With DefaultActionOnClick turned off, applying the color to cells is handled by
                // onColorButtonClicked through fillCellsWithColor.
                fillColorPickerButton.DefaultActionOnClick = false;
                fillColorPickerButton.Color = Settings.Default.LastFillColor;
                fillColorPickerButton.Click += onColorButtonClicked;
                fillColorPickerButton.SuperTip = Localization.ui.fillColorButtonSuperTip;
                fontPopup.PopupControls.Add(fillColorPickerButton);
                // Unlike the fill picker, no SuperTip is set on this control, so it keeps whatever
                // its constructor assigns.
                ToolbarColorButton textColorPickerButton = new ToolbarColorButton(cmdBars, "FontColorPicker");
                textColorPickerButton.DefaultActionOnClick = false;
                textColorPickerButton.Color = Settings.Default.LastTextColor;
                textColorPickerButton.Click += onColorButtonClicked;
                fontPopup.PopupControls.Add(textColorPickerButton);
                fontPopup.PopupControls.Add(new ToolbarLongSeparator());
                ToolbarButton fontDialogOpenBtn = new ToolbarButton(cmdBars, "FormatCellsFontDialog", false, true);
                // The Excel-derived caption is replaced with a localized one for the font dialog
                // entry.
                fontDialogOpenBtn.Text = Localization.ui.buttonFontSettings;
                fontDialogOpenBtn.SuperTip = Localization.ui.fontSettingsButtonSuperTip;
                fontPopup.PopupControls.Add(fontDialogOpenBtn);
                // The drop-down's main action opens Excel's font dialog, and its popup holds the
                // name, size, style and color controls.
                ToolbarDropDown fontDlg = new ToolbarDropDown(cmdBars, "FormatCellsFontDialog", fontPopup);
                fontDlg.ScreenTip = Localization.ui.dropDownFontScreenTip;
                fontDlg.SuperTip = Localization.ui.dropDownFontSuperTip;
                controls.Add(fontDlg);
                controls.Add(new ToolbarSeparator());
                ToolbarPopup alignPopup = new ToolbarPopup();
                ToolbarButton alignTopExcelButton = new ToolbarButton(cmdBars, "AlignTopExcel", true);
                alignTopExcelButton.SuperTip = Localization.ui.alignTopExcelSuperTip;
                alignPopup.PopupControls.Add(alignTopExcelButton);
                ToolbarButton alignMiddleExcelButton = new ToolbarButton(cmdBars, "AlignMiddleExcel", true);
                alignMiddleExcelButton.SuperTip = Localization.ui.alignMiddleExcelSuperTip;
                alignPopup.PopupControls.Add(alignMiddleExcelButton);
                ToolbarButton alignBottomExcelButton = new ToolbarButton(cmdBars, "AlignBottomExcel", true);
                alignBottomExcelButton.SuperTip = Localization.ui.alignBottomExcelSuperTip;
                alignPopup.PopupControls.Add(alignBottomExcelButton);
                alignPopup.PopupControls.Add(new ToolbarSeparator());
                ToolbarButton alignLeftButton = new ToolbarButton(cmdBars, "AlignLeft", true);
                alignLeftButton.SuperTip = Localization.ui.alignLeftSuperTip;
                alignPopup.PopupControls.Add(alignLeftButton);
                ToolbarButton alignCenterButton = new ToolbarButton(cmdBars, "AlignCenter", true);
                alignCenterButton.SuperTip = Localization.ui.alignCenterSuperTip;
                alignPopup.PopupControls.Add(alignCenterButton);
                ToolbarButton alignRightButton = new ToolbarButton(cmdBars, "AlignRight", true);
                alignRightButton.SuperTip = Localization.ui.alignRightSuperTip;
                alignPopup.PopupControls.Add(alignRightButton);
                // The alignment drop-down's own action is AlignCenter, and its popup holds the
                // three vertical and three horizontal alignments split by a separator.
                ToolbarDropDown alignDropDown = new ToolbarDropDown(cmdBars, "AlignCenter", alignPopup);
                alignDropDown.ScreenTip = Localization.ui.dropDownAlignScreenTip;
                alignDropDown.SuperTip = Localization.ui.dropDownAlignSuperTip;
                controls.Add(alignDropDown);
                ToolbarPopup bordersPopup = new ToolbarPopup();
                // The NoToggle border commands are used for the four edge buttons; the remaining
                // entries set none, all, outside or thick outside borders.
                ToolbarButton borderBottomButton = new ToolbarButton(cmdBars, "BorderBottomNoToggle");
                bordersPopup.PopupControls.Add(borderBottomButton);
                ToolbarButton borderTopButton = new ToolbarButton(cmdBars, "BorderTopNoToggle");
                bordersPopup.PopupControls.Add(borderTopButton);
                ToolbarButton borderLeftButton = new ToolbarButton(cmdBars, "BorderLeftNoToggle");
                bordersPopup.PopupControls.Add(borderLeftButton);
                ToolbarButton borderRightButton = new ToolbarButton(cmdBars, "BorderRightNoToggle");
                bordersPopup.PopupControls.Add(borderRightButton);
                bordersPopup.PopupControls.Add(new ToolbarSeparator());
                ToolbarButton bordersNoneButton = new ToolbarButton(cmdBars, "BorderNone");
                bordersPopup.PopupControls.Add(bordersNoneButton);
                ToolbarButton bordersAllButton = new ToolbarButton(cmdBars, "BordersAll");
                bordersPopup.PopupControls.Add(bordersAllButton);
                ToolbarButton bordersOutsideButton = new ToolbarButton(cmdBars, "BorderOutside");
                bordersPopup.PopupControls.Add(bordersOutsideButton);
                ToolbarButton bordersThickOutsideButton = new ToolbarButton(cmdBars, "BorderThickOutside");
                bordersPopup.PopupControls.Add(bordersThickOutsideButton);
                bordersPopup.PopupControls.Add(new ToolbarLongSeparator());
                ToolbarButton bordersMoreDialogButton = new ToolbarButton(cmdBars, "BordersMoreDialog", false, true);
                bordersPopup.PopupControls.Add(bordersMoreDialogButton);
                // The drop-down's main action opens the borders dialog, the same command as the
                // popup's last entry.
                ToolbarDropDown bordersDropDown = new ToolbarDropDown(cmdBars, "BordersMoreDialog", bordersPopup);
                bordersDropDown.ScreenTip = Localization.ui.dropDownBordersScreenTip;
                bordersDropDown.SuperTip = Localization.ui.dropDownBordersSuperTip;
                controls.Add(bordersDropDown);
                controls.Add(new ToolbarSeparator());
                // The format drop-down reuses the popup from getCellFormatPopupButtons, with its
                // own image replacing the one derived from the dialog id.
                ToolbarDropDown moreFormatsDropDown = new ToolbarDropDown(cmdBars, "FormatCellsNumberDialog", getCellFormatPopupButtons());
                moreFormatsDropDown.Image = Images.formats;
                moreFormatsDropDown.ScreenTip = Localization.ui.dropDownFormatScreenTip;
                moreFormatsDropDown.SuperTip = Localization.ui.dropDownFormatSuperTip;
                controls.Add(moreFormatsDropDown);
                // The conditional formatting popup groups highlight rules, then top, bottom and
                // average rules, then the new-rule and manage dialogs.
                ToolbarPopup conditionalFormattingPopup = new ToolbarPopup();
                ToolbarButton conditionalFormattingHighButton = new ToolbarButton(cmdBars, "ConditionalFormattingHighlightGreaterThan");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingHighButton);
                ToolbarButton conditionalFormattingLowButton = new ToolbarButton(cmdBars, "ConditionalFormattingHighlightLessThan");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingLowButton);
                ToolbarButton conditionalFormattingBetweenButton = new ToolbarButton(cmdBars, "ConditionalFormattingHighlightBetween");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingBetweenButton);
                ToolbarButton conditionalFormattingEqualButton = new ToolbarButton(cmdBars, "ConditionalFormattingHighlightEqualTo");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingEqualButton);
                ToolbarButton conditionalFormattingTextContainsButton = new ToolbarButton(cmdBars, "ConditionalFormattingHighlightTextContaining");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingTextContainsButton);
                ToolbarButton conditionalFormattingDuplicateButton = new ToolbarButton(cmdBars, "ConditionalFormattingHighlightDuplicateValues");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingDuplicateButton);
                conditionalFormattingPopup.PopupControls.Add(new ToolbarSeparator());
                ToolbarButton conditionalFormattingTopItemsButton = new ToolbarButton(cmdBars, "ConditionalFormattingTopNItems");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingTopItemsButton);
                ToolbarButton conditionalFormattingTopPercentButton = new ToolbarButton(cmdBars, "ConditionalFormattingTopNPercent");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingTopPercentButton);
                ToolbarButton conditionalFormattingBottomItemsButton = new ToolbarButton(cmdBars, "ConditionalFormattingBottomNItems");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingBottomItemsButton);
                ToolbarButton conditionalFormattingBottomPercentButton = new ToolbarButton(cmdBars, "ConditionalFormattingBottomNPercent");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingBottomPercentButton);
                ToolbarButton conditionalFormattingAboveAverageButton = new ToolbarButton(cmdBars, "ConditionalFormattingAboveAverage");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingAboveAverageButton);
                ToolbarButton conditionalFormattingBelowAverageButton = new ToolbarButton(cmdBars, "ConditionalFormattingBelowAverage");
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingBelowAverageButton);
                conditionalFormattingPopup.PopupControls.Add(new ToolbarLongSeparator());
                ToolbarButton conditionalFormattingNewRuleButton = new ToolbarButton(cmdBars, "ConditionalFormattingNewRule", false, true);
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingNewRuleButton);
                ToolbarButton conditionalFormattingManageButton = new ToolbarButton(cmdBars, "ConditionalFormattingsManage", false, true);
                // The SuperTip is cleared explicitly here and on the insert dialog button below,
                // so no extended tip appears for them.
                conditionalFormattingManageButton.SuperTip = string.Empty;
                conditionalFormattingPopup.PopupControls.Add(conditionalFormattingManageButton);
                ToolbarDropDown conditionalFormattingDropDown = new ToolbarDropDown(cmdBars, "ConditionalFormattingMenu", conditionalFormattingPopup);
                conditionalFormattingDropDown.ScreenTip = Localization.ui.conditionalFormattingMenuScreenTip;
                conditionalFormattingDropDown.SuperTip = Localization.ui.conditionalFormattingMenuSuperTip;
                controls.Add(conditionalFormattingDropDown);
                controls.Add(new ToolbarSeparator());
                ToolbarPopup insertDeletePopup = new ToolbarPopup();
                // The insert commands come first; the delete commands follow the long separator.
                ToolbarButton cellsInsertDialogButton = new ToolbarButton(cmdBars, "CellsInsertDialog");
                cellsInsertDialogButton.ScreenTip = Localization.ui.cellsInsertDialogScreenTip;
                cellsInsertDialogButton.SuperTip = string.Empty;
                insertDeletePopup.PopupControls.Add(cellsInsertDialogButton);
                ToolbarButton rowsInsertButton = new ToolbarButton(cmdBars, "SheetRowsInsert");
                rowsInsertButton.ScreenTip = Localization.ui.sheetRowsInsertScreenTip;
                insertDeletePopup.PopupControls.Add(rowsInsertButton);
                ToolbarButton columnsInsertButton = new ToolbarButton(cmdBars, "SheetColumnsInsert");
                columnsInsertButton.ScreenTip = Localization.ui.sheetColumnsInsertScreenTip;
                insertDeletePopup.PopupControls.Add(columnsInsertButton);
                ToolbarButton sheetInsertButton = new ToolbarButton(cmdBars, "SheetInsert");
                sheetInsertButton.ScreenTip = Localization.ui.sheetInsertScreenTip;
                insertDeletePopup.PopupControls.Add(sheetInsertButton);
                insertDeletePopup.PopupControls.Add(new ToolbarLongSeparator());
                ToolbarButton cellsDeleteButton = new ToolbarButton(cmdBars, "CellsDelete");
                cellsDeleteButton.ScreenTip = Localization.ui.cellsDeleteScreenTip;
                insertDeletePopup.PopupControls.Add(cellsDeleteButton);
                ToolbarButton rowDeleteButton = new ToolbarButton(cmdBars, "SheetRowsDelete");
                rowDeleteButton.ScreenTip = Localization.ui.sheetRowsDeleteScreenTip;
                insertDeletePopup.PopupControls.Add(rowDeleteButton);
                ToolbarButton columnDeleteButton = new ToolbarButton(cmdBars, "SheetColumnsDelete");
                columnDeleteButton.ScreenTip = Localization.ui.sheetColumnsDeleteScreenTip;
                insertDeletePopup.PopupControls.Add(columnDeleteButton);
                ToolbarButton sheetDeleteButton = new ToolbarButton(cmdBars, "SheetDelete");
                sheetDeleteButton.ScreenTip = Localization.ui.sheetDeleteScreenTip;
                insertDeletePopup.PopupControls.Add(sheetDeleteButton);
                ToolbarDropDown insertDeleteDropDown = new ToolbarDropDown(cmdBars, "CellsInsertDialog", insertDeletePopup);
                // The resource image replaces the one derived from CellsInsertDialog, because the
                // drop-down covers both inserting and deleting.
                insertDeleteDropDown.Image = Images.remove_rows_columns;
                insertDeleteDropDown.ScreenTip = Localization.ui.dropDownInsertDeleteScreenTip;
                insertDeleteDropDown.SuperTip = Localization.ui.dropDownInsertDeleteSuperTip;
                controls.Add(insertDeleteDropDown);
                controls.Add(new ToolbarSeparator());
                // The sum popup pairs Excel's AutoSum commands with images from the add-in's
                // resources instead of Excel's icons.
                ToolbarPopup sumPopup = new ToolbarPopup();
                ToolbarButton sumSignButton = new ToolbarButton(cmdBars, "AutoSum");
                sumSignButton.Image = Images.sign_sum;
                sumSignButton.SuperTip = Localization.ui.autoSumSuperTip;
                sumPopup.PopupControls.Add(sumSignButton);

                ToolbarButton averageButton = new ToolbarButton(cmdBars, "AutoSumAverage");
                averageButton.SuperTip = Localization.ui.buttonAverageSuperTip;
                averageButton.Image = Images.average;
                sumPopup.PopupControls.Add(averageButton);
                ToolbarButton countButton = new ToolbarButton(cmdBars, "AutoSumCount");
                countButton.SuperTip = Localization.ui.buttonCountSuperTip;
                countButton.Image = Images.count;
                sumPopup.PopupControls.Add(countButton);
                ToolbarButton maxButton = new ToolbarButton(cmdBars, "AutoSumMax");
                maxButton.SuperTip = Localization.ui.buttonMaxSuperTip;
                maxButton.Image = Images.max;
                sumPopup.PopupControls.Add(maxButton);
                ToolbarButton minButton = new ToolbarButton(cmdBars, "AutoSumMin");
                minButton.SuperTip = Localization.ui.buttonMinSuperTip;
                minButton.Image = Images.min;
                sumPopup.PopupControls.Add(minButton);
                sumPopup.PopupControls.Add(new ToolbarLongSeparator());
                ToolbarButton moreFunctionsButton = new ToolbarButton(cmdBars, "AutoSumMoreFunctions", false, true);
                // This GetImage overload receives the same CommandBars object and borrows the
                // FunctionWizard icon for the more-functions entry.
                moreFunctionsButton.Image = MSOUtils.GetImage(cmdBars, "FunctionWizard", Consts.ToolbarImageSize);
                sumPopup.PopupControls.Add(moreFunctionsButton);
                ToolbarDropDown sumDropDown = new ToolbarDropDown(cmdBars, "AutoSum", sumPopup);
                sumDropDown.ScreenTip = Localization.ui.dropDownFunctionsScreenTip;
                sumDropDown.SuperTip = Localization.ui.dropDownFunctionsSuperTip;
                controls.Add(sumDropDown);
                controls.Add(new ToolbarSeparator());
                ToolbarPopup sortFilterPopup = new ToolbarPopup();
                ToolbarButton sortAscendingExcelButton = new ToolbarButton(cmdBars, "SortAscendingExcel");
                sortAscendingExcelButton.ScreenTip = Localization.ui.sortAscendingExcelScreenTip;
                sortAscendingExcelButton.SuperTip = Localization.ui.sortAscendingExcelSuperTip;
                sortFilterPopup.PopupControls.Add(sortAscendingExcelButton);
                ToolbarButton sortDescendingExcelButton = new ToolbarButton(cmdBars, "SortDescendingExcel");
                sortDescendingExcelButton.ScreenTip = Localization.ui.sortDescendingExcelScreenTip;
                sortDescendingExcelButton.SuperTip = Localization.ui.sortDescendingExcelSuperTip;
                sortFilterPopup.PopupControls.Add(sortDescendingExcelButton);
                ToolbarButton sortCustomExcelButton = new ToolbarButton(cmdBars, "SortCustomExcel");
                sortCustomExcelButton.ScreenTip = Localization.ui.sortCustomExcelScreenTip;
                sortCustomExcelButton.SuperTip = Localization.ui.sortCustomExcelSuperTip;
                sortFilterPopup.PopupControls.Add(sortCustomExcelButton);
                sortFilterPopup.PopupControls.Add(new ToolbarLongSeparator());
                ToolbarButton filterButton = new ToolbarButton(cmdBars, "Filter");
                filterButton.ScreenTip = Localization.ui.filterScreenTip;
                filterButton.SuperTip = Localization.ui.filterSuperTip;
                sortFilterPopup.PopupControls.Add(filterButton);
                ToolbarButton sortClearButton = new ToolbarButton(cmdBars, "SortClear");
                sortClearButton.ScreenTip = Localization.ui.sortClearScreenTip;
                sortClearButton.SuperTip = Localization.ui.sortClearSuperTip;
                sortFilterPopup.PopupControls.Add(sortClearButton);
                ToolbarButton advancedFilterDialogButton = new ToolbarButton(cmdBars, "AdvancedFilterDialog");
                advancedFilterDialogButton.ScreenTip = Localization.ui.advancedFilterDialogScreenTip;
                advancedFilterDialogButton.SuperTip = Localization.ui.advancedFilterDialogSuperTip;
                sortFilterPopup.PopupControls.Add(advancedFilterDialogButton);
                // The sort and filter drop-down uses SortFilterMenu as its main id, and its popup
                // holds three sort commands, a long separator, then three filter commands.
                ToolbarDropDown sortFilterDropDown = new ToolbarDropDown(cmdBars, "SortFilterMenu", sortFilterPopup);
                sortFilterDropDown.ScreenTip = Localization.ui.dropDownSortFilterScreenTip;
                sortFilterDropDown.SuperTip = Localization.ui.dropDownSortFilterSuperTip;
                controls.Add(sortFilterDropDown);
                // Find is added as a plain button, not inside a popup, so it sits beside the sort
                // drop-down in the same group.
                ToolbarButton findReplaceExcelButton = new ToolbarButton(cmdBars, "FindDialogExcel");
                findReplaceExcelButton.ScreenTip = Localization.ui.findDialogExcelScreenTip;
                findReplaceExcelButton.SuperTip = Localization.ui.findDialogExcelSuperTip;
                controls.Add(findReplaceExcelButton);
                controls.Add(new ToolbarSeparator());
                ToolbarPopup insertPopup = new ToolbarPopup();
                ToolbarButton tableInsertExcelButton = new ToolbarButton(cmdBars, "TableInsertExcel");
                tableInsertExcelButton.ScreenTip = Localization.ui.tableInsertExcelScreenTip;
                tableInsertExcelButton.SuperTip = Localization.ui.tableInsertExcelSuperTip;
                insertPopup.PopupControls.Add(tableInsertExcelButton);
                ToolbarButton pivotTableInsertButton = new ToolbarButton(cmdBars, "PivotTableInsert");
                pivotTableInsertButton.ScreenTip = Localization.ui.pivotTableInsertScreenTip;
                pivotTableInsertButton.SuperTip = Localization.ui.pivotTableInsertSuperTip;
                insertPopup.PopupControls.Add(pivotTableInsertButton);
                ToolbarButton newCommentInsertButton = new ToolbarButton(cmdBars, "ReviewNewComment");
                newCommentInsertButton.ScreenTip = Localization.ui.reviewNewCommentScreenTip;
                newCommentInsertButton.SuperTip = Localization.ui.reviewNewCommentSuperTip;
                insertPopup.PopupControls.Add(newCommentInsertButton);
                ToolbarButton hyperlinkInsertButton = new ToolbarButton(cmdBars, "HyperlinkInsert");
                hyperlinkInsertButton.ScreenTip = Localization.ui.hyperlinkInsertScreenTip;
                hyperlinkInsertButton.SuperTip = Localization.ui.hyperlinkInsertSuperTip;
                insertPopup.PopupControls.Add(hyperlinkInsertButton);
                insertPopup.PopupControls.Add(new ToolbarLongSeparator());
                ToolbarButton chartInsertExcelButton = new ToolbarButton(cmdBars, "ChartInsert");
                chartInsertExcelButton.ScreenTip = Localization.ui.chartInsertGalleryNewScreenTip;
                chartInsertExcelButton.SuperTip = Localization.ui.chartInsertGalleryNewSuperTip;
                insertPopup.PopupControls.Add(chartInsertExcelButton);
                ToolbarButton pictureInsertFromFileButton = new ToolbarButton(cmdBars, "PictureInsertFromFile");
                pictureInsertFromFileButton.ScreenTip = Localization.ui.pictureInsertFromFileScreenTip;
                pictureInsertFromFileButton.SuperTip = Localization.ui.pictureInsertFromFileSuperTip;
                insertPopup.PopupControls.Add(pictureInsertFromFileButton);
                ToolbarButton smartArtInsertButton = new ToolbarButton(cmdBars, "SmartArtInsert");
                insertPopup.PopupControls.Add(smartArtInsertButton);
                ToolbarButton textBoxInsertExcelButton = new ToolbarButton(cmdBars, "TextBoxInsertExcel");
                textBoxInsertExcelButton.ScreenTip = Localization.ui.textBoxInsertExcelScreenTip;
                textBoxInsertExcelButton.SuperTip = Localization.ui.textBoxInsertExcelSuperTip;
                insertPopup.PopupControls.Add(textBoxInsertExcelButton);
                // The insert drop-down uses ShapesInsertGallery as its main action, with a
                // resource image replacing Excel's icon.
                ToolbarDropDown insertDropDown = new ToolbarDropDown(cmdBars, "ShapesInsertGallery", insertPopup);
                insertDropDown.Image = Images.insert;
                insertDropDown.ScreenTip = Localization.ui.dropDownInsertScreenTip;
                insertDropDown.SuperTip = Localization.ui.dropDownInsertSuperTip;
                controls.Add(insertDropDown);
                controls.Add(new ToolbarSeparator());
                // Built with the parameterless constructor and given its popup through PopupForm,
                // because it wraps no Excel command; all three entries are handled by
                // onHelpAboutButtonClicked.
                ToolbarDropDown helpAboutDropDown = new ToolbarDropDown();
                helpAboutDropDown.ScreenTip = Localization.ui.helpAboutDropDownScreenTip;
                helpAboutDropDown.SuperTip = Localization.ui.helpAboutDropDownSuperTip;
                helpAboutDropDown.Image = Images.about;
                helpAboutDropDown.PopupForm = getHelpAboutPopupButtons();
                controls.Add(helpAboutDropDown);
                // The list ends with a separator after the help group as well.
                controls.Add(new ToolbarSeparator());
                // Returning from inside try still runs the finally block, so CommandBars is
                // released before the caller receives the list.
                return controls;
            }
            catch (Exception) { }
            finally
            {
                // Releases the COM reference held by this method; the controls built with it
                // received it only during their construction calls here.
                if (cmdBars != null)
                    Common.adxUtils.ReleaseComObject(cmdBars);
                cmdBars = null;
            }
            // Reached only when an exception was swallowed above.
            return null;
        }


        /// <summary>
        /// Shows or hides the task pane and saves that choice, then adjusts the ribbon. With
        /// show=true and firstShow=false the pane opens and the ribbon is hidden. With show=false
        /// and firstShow=false the pane hides and the ribbon is shown again. With firstShow=true,
        /// used when the first workbook restores the saved state, the ribbon is left untouched.
        /// </summary>
        public void ShowPane(bool show, bool firstShow)
        {
            // Saved on every call, so the next session's first workbook restores whichever state
            // was chosen last.
            Settings.Default.PaneVisible = show;
            Settings.Default.Save();
            // Showing goes through the task pane item, while hiding only changes Visible on an
            // existing instance, so hiding before the pane was ever created does nothing.
            if (show)
                TaskPaneItem.ShowTaskPane();
            else
                if (TaskPaneItem.TaskPaneInstance != null)
                    TaskPaneItem.TaskPaneInstance.Visible = false;

            // Pairing the pane with the ribbon means an opened pane replaces the ribbon, and
            // closing the pane brings the ribbon back.
            if (show && !firstShow)
            {
                MSOUtils.HideRibbon();
            }
            else
            {
                if (!firstShow)
                    MSOUtils.ShowRibbon();
            }
        }


        /// <summary>
        /// Applies a color to the current selection: fill=true sets the cell interior, and
        /// fill=false sets the font color. A selection that is not a Range, such as a shape or
        /// chart, is left alone. ColorTranslator.ToOle returns the Windows OLE color value, so
        /// Color.Red with RGB 255,0,0 becomes 255, while pure blue becomes 16711680. Errors are
        /// swallowed and every COM object obtained is released in finally.
        /// </summary>
        private static void fillCellsWithColor(bool fill, Color color)
        {
            object selection = null;
            Microsoft.Office.Interop.Excel.Interior interior = null;
            Microsoft.Office.Interop.Excel.Font font = null;

            try
            {
                selection = Common.XL.adxExcelUtils.Application.Selection;

                // Returning here still runs the finally block, which releases the selection
                // object.
                if (!(selection is Microsoft.Office.Interop.Excel.Range))
                    return;

                if (fill)
                {
                    // Only one of interior or font is ever fetched, depending on fill, so the
                    // other stays null and its release is skipped.
                    interior = (selection as Microsoft.Office.Interop.Excel.Range).Interior;
                    interior.Color = System.Drawing.ColorTranslator.ToOle(color);
                    // Returns from inside try; finally then releases both the interior and the
                    // selection.
                    return;
                }

                font = (selection as Microsoft.Office.Interop.Excel.Range).Font;
                font.Color = System.Drawing.ColorTranslator.ToOle(color);
                return;
            }
            catch (Exception) { }
            finally
            {

                // Each reference is released only if it was obtained, because an early return or
                // exception can leave any of them null.
                if (selection != null)
                    Common.adxUtils.ReleaseComObject(selection);
                selection = null;
                if (interior != null)
                    Common.adxUtils.ReleaseComObject(interior);
                interior = null;
                if (font != null)
                    Common.adxUtils.ReleaseComObject(font);
                font = null;

            }

        }

        #endregion

        #region ThisAddIn Members

        /// <summary>
        /// Created on first access and reused afterwards. Passing the module's container registers
        /// the list with it, so the container disposes it along with the module. The single image
        /// sits at index 0, which GetRibbonGroup selects.
        /// </summary>
        internal ImageList ImageList32
        {
            get
            {
                if (imageList32 == null)
                {
                    imageList32 = new ImageList(this.module.GetContainer());
                    imageList32.ColorDepth = ColorDepth.Depth32Bit;
                    // The 32-pixel size must match Images._32; images of other sizes are scaled
                    // when the ImageList stores them.
                    imageList32.ImageSize = new Size(32, 32);
                    imageList32.Images.Add(Images._32);
                }
                return imageList32;
            }
        }

        /// <summary>
        /// The 48-pixel counterpart of ImageList32, used when the screen DPI reaches the threshold
        /// checked in GetRibbonGroup.
        /// </summary>
        internal ImageList ImageList48
        {
            get
            {
                if (imageList48 == null)
                {
                    imageList48 = new ImageList(module.GetContainer());
                    imageList48.ColorDepth = ColorDepth.Depth32Bit;
                    imageList48.ImageSize = new Size(48, 48);
                    imageList48.Images.Add(Images._48);
                }
                return imageList48;
            }
        }
        
        /// <summary>
        /// Each access asks XlTaskPanesManager for the item registered for the TaskPane type and
        /// passes a configuration callback. The settings dock the pane at the bottom with a thin
        /// border, with no dragging, drop positions, hidden state, close button, header or
        /// splitter, so the user cannot move or close it by hand and ShowPane controls its
        /// visibility.
        /// </summary>
        private static AddinExpress.XL.ADXExcelTaskPanesCollectionItem TaskPaneItem
        {
            get
            {
                return Common.XlTaskPanesManager.GetItem(typeof(TaskPane), item =>
                {
                    item.AllowedDropPositions = ADXExcelAllowedDropPositions.NotAllowed;
                    item.IsDragDropAllowed = false;
                    item.IsHiddenStateAllowed = false;
                    item.Position = ADXExcelTaskPanePosition.Bottom;
                    item.RegionBorder = ADXRegionBorderStyle.ThinSingle;
                    item.RestoreFromMinimizedState = true;
                    item.CloseButton = false;
                    item.AlwaysShowHeader = false;
                    // A splitter size of 0, together with Splitter set to NotAllowed, prevents
                    // resizing the pane against the worksheet area.
                    item.SplitterSize = 0;
                    item.Splitter = ADXExcelSplitter.NotAllowed;
                });
            }
        }
        /// <summary>
        /// Exposes the same application event source received from the main module, so other
        /// classes can subscribe to it.
        /// </summary>
        internal ADXExcelAppEvents Events
        {
            get { return events; }
        }

        #endregion

        #region Event methods

        /// <summary>
        /// Runs once the host has finished loading. The pane is scheduled to appear only when
        /// UserControl is true, meaning the user started or took control of Excel rather than an
        /// automation client. On an unsupported Excel version a warning is shown and the flag stays
        /// false, so the pane is never restored automatically in that session.
        /// </summary>
        private void onAddinStartupComplete(object sender, EventArgs e)
        {
            // If the host application is not an Excel _Application, the as-cast yields null and
            // userControl is false, so nothing is scheduled.
            _Application app = module.HostApplication as _Application;
            bool userControl = app != null ? app.UserControl : false;
            if (userControl)
            {

                if (AddinExpress.AddIns.Common.XlTaskPanesManager.GetInstance().FormsManager == null){};

                if (AddinExpress.AddIns.Common.XL.adxExcelUtils.Application.appVersion == AddinExpress.AddIns.Common.XL.ExcelVersion.NotSupported)
                {
                    var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    // The add-in assembly's version string is inserted into the warning next to
                    // the product name.
                    string ver = assembly.GetName().Version.ToString();
                    AddinExpress.AddIns.Common.Messages.ShowWarning(
                        string.Format(
                            Localization.messages.NotSupportVersionFormat,
                            Localization.strings.ProductName, ver),
                        Localization.strings.ProductNameShort);
                    // Returning before the flag assignment is what prevents the pane from opening
                    // on an unsupported version.
                    return;
                }

                // Consumed by whichever of onNewWorkbook or onWorkbookOpen fires first.
                showTaskPaneAfterOpen = true;
            }

        }

        /// <summary>
        /// Disposes the shared task pane manager when the add-in unloads.
        /// </summary>
        private void onAddinFinalize(object sender, EventArgs e)
        {
            AddinExpress.AddIns.Common.XlTaskPanesManager.Dispose();
        }

        /// <summary>
        /// The ribbon button opens the pane and, because firstShow is false, hides the ribbon.
        /// </summary>
        private void onRibbonButtonClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            ShowPane(true, false);
        }

        /// <summary>
        /// Refreshes control states in the toolbar from Excel's command bars, but only while the
        /// pane exists and is visible, so a hidden pane costs nothing here. The CommandBars object
        /// is fetched per call and released in finally, and errors are swallowed.
        /// </summary>
        void onCommandBarsUpdate(object sender, System.EventArgs e)
        {
            if (TaskPaneItem.TaskPaneInstance == null)
                return;
            if (!TaskPaneItem.TaskPaneInstance.Visible)
                return;

            Microsoft.Office.Core.CommandBars cmdBars = null;
            try
            {
                // Fetched only after both guards pass, so no COM reference is taken while the pane
                // is hidden.
                cmdBars = MSOUtils.ExcelApp.CommandBars;

                (TaskPaneItem.TaskPaneInstance as TaskPane).UpdateControlStates(cmdBars);
            }
            catch (Exception) { }
            finally
            {
                if (cmdBars != null)
                    Common.adxUtils.ReleaseComObject(cmdBars);
                cmdBars = null;
            }
        }

        /// <summary>
        /// The flag is cleared before ShowPane so only the first workbook after startup restores
        /// the saved pane visibility. firstShow=true keeps ShowPane from touching the ribbon, and
        /// TryToHideRibbon is then called for every new workbook.
        /// </summary>
        private void onNewWorkbook(object sender, object hostObj)
        {
            if (showTaskPaneAfterOpen)
            {
                // Clearing first also means a workbook opened later cannot reapply the saved state
                // over a user's changes.
                showTaskPaneAfterOpen = false;
                ShowPane(Settings.Default.PaneVisible, true);
            }
            MSOUtils.TryToHideRibbon();
        }

        /// <summary>
        /// Same handling as onNewWorkbook for opened workbooks; if a new workbook already consumed
        /// the flag, only the ribbon hide attempt runs.
        /// </summary>
        private void onWorkbookOpen(object sender, object hostObj)
        {
            if (showTaskPaneAfterOpen)
            {
                showTaskPaneAfterOpen = false;
                ShowPane(Settings.Default.PaneVisible, true);
            }
            MSOUtils.TryToHideRibbon();
        }

        private void onSheetSelectionChange(object sender, object sheet, object range)
        {
        }

        /// <summary>
        /// Applies the clicked button's Tag as the selection's number format, except for the dialog
        /// entry, which runs Excel's format dialog. The sender must be a ToolbarControl with a
        /// non-null Tag, because the first check runs outside the try block.
        /// </summary>
        private static void onFormatButtonClicked(object sender, EventArgs e)
        {
            if ((sender as ToolbarControl).Tag.ToString() == "FormatCellsNumberDialog")
            {
                // The dialog path returns before reading the selection, so no COM reference is
                // taken for it.
                MSOUtils.Click("FormatCellsNumberDialog");
                return;
            }

            object selection = null;

            try
            {
                // The whole Range selection receives the Tag object as its NumberFormat in a
                // single assignment; any other selection type is ignored, and Excel errors are
                // swallowed.
                selection = Common.XL.adxExcelUtils.Application.Selection;

                if (!(selection is Microsoft.Office.Interop.Excel.Range))
                    return;

                (selection as Microsoft.Office.Interop.Excel.Range).NumberFormat = (sender as ToolbarControl).Tag;
 
            }
            catch (Exception) { }
            finally
            {
 
                // The selection is released whether the format was applied, skipped or failed.
                if (selection != null)
                    Common.adxUtils.ReleaseComObject(selection);
                selection = null;

            }

        }

        /// <summary>
        /// Dispatches on the button's Tag with exact string comparison: About opens the
        /// free-version about form, Help opens the product help link, and Support starts a process
        /// with the string produced by GenerateSupportMail, so the shell opens whatever handler is
        /// registered for it. Any other Tag does nothing.
        /// </summary>
        private static void onHelpAboutButtonClicked(object sender, EventArgs e)
        {
            if ((sender as ToolbarControl).Tag.ToString() == "About")
            {
                // The thread info object is created per click and disposed when the form call
                // returns.
                using (Common.AdxThreadInfo adxThreadInfo = new AddinExpress.AddIns.Common.AdxThreadInfo(Consts.GetThreadInfoProperties()))
                    adxThreadInfo.ShowAboutFormFreeVersion(false);
                return;
            }

            if ((sender as ToolbarControl).Tag.ToString() == "Help")
            {
                AddinExpress.AddIns.Common.adxHtmlHelp.ShowHelp(Localization.strings.ProductHelpLink);
                return;
            }

            if ((sender as ToolbarControl).Tag.ToString() == "Support")
            {
                using (Common.AdxThreadInfo adxThreadInfo = new AddinExpress.AddIns.Common.AdxThreadInfo(Consts.GetThreadInfoProperties()))
                {
                    System.Diagnostics.Process.Start(adxThreadInfo.GenerateSupportMail());
                }
                return;
            }
        }

        /// <summary>
        /// Tells the two color pickers apart by their IDMSO. The chosen color is saved to settings
        /// before it is applied, so even if applying to the cells fails, the picker starts from
        /// that color next session. IDs other than the two picker ids are ignored.
        /// </summary>
        private static void onColorButtonClicked(object sender, EventArgs e)
        {
            if ((sender as ToolbarControl).IDMSO == "CellFillColorPicker")
            {
                Settings.Default.LastFillColor = (sender as ToolbarColorButton).Color;
                Settings.Default.Save();
                // true selects the cell fill; the font branch below passes false.
                fillCellsWithColor(true, (sender as ToolbarColorButton).Color);
                return;
            }

            if ((sender as ToolbarControl).IDMSO == "FontColorPicker")
            {
                Settings.Default.LastTextColor = (sender as ToolbarColorButton).Color;
                Settings.Default.Save();
                fillCellsWithColor(false, (sender as ToolbarColorButton).Color);
            }
        } 

        /// <summary>
        /// Sets the font name of every cell in a Range selection to the name chosen in the font
        /// box; other selections are ignored. Errors such as an unknown font name are swallowed,
        /// and both COM objects are released.
        /// </summary>
        private static void onSelectedFontChanged(object sender, SelectedFontNameChangedArgs e)
        {
            object selection = null;
            Microsoft.Office.Interop.Excel.Font font = null;

            try
            {
                selection = Common.XL.adxExcelUtils.Application.Selection;

                if (!(selection is Microsoft.Office.Interop.Excel.Range))
                    return;


                font = (selection as Microsoft.Office.Interop.Excel.Range).Font;
                // A null Font ends the handler, and finally still releases the selection.
                if (font == null)
                    return;
                font.Name = e.FontName;
            }
            catch (Exception) { }
            finally
            {

                if (selection != null)
                    Common.adxUtils.ReleaseComObject(selection);
                selection = null;

                if (font != null)
                    Common.adxUtils.ReleaseComObject(font);
                font = null;

            }

        }

        /// <summary>
        /// Same pattern as onSelectedFontChanged, but assigns the chosen size to the selection's
        /// Font.
        /// </summary>
        private static void onFontSizeChanged(object sender, FontSizeChangedArgs e)
        {
            object selection = null;
            Microsoft.Office.Interop.Excel.Font font = null;

            try
            {
                selection = Common.XL.adxExcelUtils.Application.Selection;

                if (!(selection is Microsoft.Office.Interop.Excel.Range))
                    return;


                font = (selection as Microsoft.Office.Interop.Excel.Range).Font;
                if (font == null)
                    return;
                // Excel rejects out-of-range sizes by throwing, and the empty catch absorbs that.
                font.Size = e.FontSize;
            }
            catch (Exception) { }
            finally
            {

                if (selection != null)
                    Common.adxUtils.ReleaseComObject(selection);
                selection = null;

                if (font != null)
                    Common.adxUtils.ReleaseComObject(font);
                font = null;

            }

        }

        #endregion

        #region Ribbon methods

        /// <summary>
        /// Adds a shared group to the given tab for the Excel workbook ribbon and then fills it
        /// directly through GetRibbonGroup. The group's Id must equal the string checked in
        /// GetRibbonGroup, or the button is never created.
        /// </summary>
        public void GetRibbonTab(AddinExpress.MSO.ADXRibbonTab tab)
        {
            ribbonTab = tab;
            //  group
            ribbonGroup = new ADXRibbonGroup(tab.Container);
            tab.Controls.Add(ribbonGroup);
            ribbonGroup.Caption = Localization.ui.ribbonGroupCaption;
            // Shared lets the group be used together with other add-ins that place groups on the
            // same tab.
            ribbonGroup.Shared = true;
            ribbonGroup.Id = "TabIxnenex.GroupSmartToolbar";
            ribbonGroup.ImageTransparentColor = Color.Transparent;
            ribbonGroup.Ribbons = ADXRibbons.msrExcelWorkbook;
            // On displays where DPIUtils reports short tab names, the tab caption is replaced with
            // the short localized version.
            if (Common.DPIUtils.IsShortRibbonTabNames(module.NativeWindowHandle))
                tab.Caption = Localization.ui.ribbonTabShort;
            // Called directly here so the button exists without waiting for the host to request
            // the group.
            GetRibbonGroup(ribbonGroup);
        }

        /// <summary>
        /// Adds the single large button that opens the pane. It returns without changes when the
        /// button was already created, when group is null, or when the group's Id is not this
        /// add-in's, so repeated or foreign calls are harmless.
        /// </summary>
        public void GetRibbonGroup(AddinExpress.MSO.ADXRibbonGroup group)
        {
            if (ribbonCreated || group == null || group.Id != "TabIxnenex.GroupSmartToolbar")
                return;
            ribbonButton = new ADXRibbonButton(module.GetContainer());
            group.Controls.Add(ribbonButton);
            ribbonButton.Caption = Localization.ui.ribbonButton;
            ribbonButton.Id = "TabIxnenex.GroupSelectBy.SelectButton";
            ribbonButton.Size = ADXRibbonXControlSize.Large;
            ribbonButton.ScreenTip = Localization.strings.ProductNameShort;
            ribbonButton.SuperTip = Localization.ui.ribbonButtonScreenTip;
            ribbonButton.ImageTransparentColor = Color.Transparent;
            // At 144 DPI or more the 48-pixel list is used, and below that the 32-pixel list; at
            // 120 DPI, for example, the button gets the 32-pixel image.
            ribbonButton.ImageList = Common.DPIUtils.DPI >= 144 ? ImageList48 : ImageList32;
            // Index 0 is the only image either list holds.
            ribbonButton.Image = 0;
            ribbonButton.Ribbons = ADXRibbons.msrExcelWorkbook;
            ribbonButton.OnClick += this.onRibbonButtonClick;
            // Set only after the button is added, configured and subscribed, so later calls from
            // the host skip creation.
            ribbonCreated = true;
        }

        #endregion

        #region CommandBar methods

        public void GetCommandBar(AddinExpress.MSO.ADXCommandBar bar)
        {
        }

        public void GetCommandBarQuickTools(AddinExpress.MSO.ADXCommandBar bar)
        {
        }

        public void GetCommandBarPopup(AddinExpress.MSO.ADXCommandBarPopup popup)
        {
        }
        #endregion


    }
 }
