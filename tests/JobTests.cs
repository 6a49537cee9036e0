/*
 * Tests the add-in end to end through Host, one scenario per job. Each test builds a fresh host,
 * which connects the module, loads the ribbon and signals startup. Most tests then open a
 * workbook, because the pane first appears on a workbook event. They then click, press or choose
 * on the ribbon and toolbar controls as a user would, and check the stub Excel's state: formats of
 * the selection, pressed commands, ribbon height and printed output. Settings.Default is shared
 * across tests, which is why the colours test sets its saved colours before creating a host and
 * reloads them afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.AddIns.Common.WinForms;
using AddinExpress.AddIns.xlSmartToolbar;
using AddinExpress.AddIns.xlSmartToolbar.Localization;
using DevExpress.XtraEditors;
using Xunit;

/// <summary>One test for each job of the add-in, driven through the host as a user drives it.</summary>
public class JobTests
{
    /// <summary>
    /// The colour the colours test expects the picker to return for the spot it clicks, and to save
    /// for the next host.
    /// </summary>
    static readonly Color Orange = Color.FromArgb(255, 0xFF, 0xC0, 0x00);

    [Fact]
    public void Load_RibbonTabHoldsGroupWithLargeButtonAnd32PixelImage()
    {
        using (var host = new Host())
        {
            // LoadRibbon turns the tab, the group and the button into three plain buttons in that
            // order, so the add-in's own button is index 2. With the host's default DPI of 96 its
            // image is 32 pixels wide.
            var buttons = host.Excel.Ribbon.Controls.Cast<Button>().ToArray();
            Assert.Equal(new[] { ui.ribbonTab, ui.ribbonGroupCaption, ui.ribbonButton }, buttons.Select(b => b.Text));
            Assert.Equal(32, buttons[2].Image.Width);
        }
    }

    [Fact]
    public void StartUp_FirstWorkbookShowsSavedPaneAndMinimisesRibbonOnce()
    {
        // With the saved flag false, the first workbook minimises the ribbon and sets the flag.
        // The 70 threshold separates the stub's minimised height of 55 from its expanded height of
        // 140.
        using (var host = new Host(ribbonMinimized: false))
        {
            Assert.Null(host.Pane);
            host.Excel.AddWorkbook();
            Assert.True(host.Pane.Visible);
            Assert.True(host.RibbonHeight < 70);
            Assert.True(Settings.Default.FristRibbonMinimized);
            // This toggles the ribbon back to 140. Because the flag is now true, the second
            // workbook leaves the ribbon expanded.
            host.Excel.CommandBars.ExecuteMso("MinimizeRibbon");
            host.Excel.AddWorkbook();
            Assert.True(host.RibbonHeight >= 70);
        }
    }

    [Fact]
    public void RibbonButton_ShowsPaneAtBottomSavesItAndMinimisesRibbon()
    {
        // The pane was saved as hidden, so the workbook shows no pane and does not minimise the
        // ribbon.
        using (var host = new Host(paneVisible: false))
        {
            host.Excel.AddWorkbook();
            Assert.Null(host.Pane);
            Assert.True(host.RibbonHeight >= 70);
            // Controls[2] is the add-in's ribbon button; its click reaches the button's OnClick
            // through ADXRibbonButton.Click.
            Host.Click(host.Excel.Ribbon.Controls[2]);
            Assert.True(host.Pane.Visible);
            Assert.Equal(DockStyle.Bottom, host.Pane.Dock);
            Assert.True(Settings.Default.PaneVisible);
            Assert.True(host.RibbonHeight < 70);
        }
    }

    [Fact]
    public void ToolbarCommands_ShownInOrderWithTipsAndRunAfterPopupCloses()
    {
        using (var host = new Host())
        {
            host.Excel.AddWorkbook();
            // 22 entries in toolbar order; a null entry is a control with no idMso.
            Assert.Equal(new[] { "Paste", "FormatPainter", null, "FormatCellsFontDialog", null, "AlignCenter", "BordersMoreDialog", null,
                "FormatCellsNumberDialog", "ConditionalFormattingMenu", null, "CellsInsertDialog", null, "AutoSum", null,
                "SortFilterMenu", "FindDialogExcel", null, "ShapesInsertGallery", null, null, null }, host.Toolbar.Select(c => c.IDMSO));
            Assert.Equal(ui.dropDownPasteScreenTip, host.Toolbar[0].ScreenTip);
            Assert.Equal(ui.dropDownPasteSuperTip, host.Toolbar[0].SuperTip);
            // The stub derives this screen tip from the idMso by inserting a space at each
            // lower-to-upper case boundary: FormatPainter becomes "Format Painter".
            Assert.Equal("Format Painter", host.Toolbar[1].ScreenTip);
            Assert.Equal(ui.buttonFormatPainterSuperTip, host.Toolbar[1].SuperTip);

            var font = host.DropDown("FormatCellsFontDialog");
            // x = 45 lands on the drop-down's arrow part, which opens its popup; x = 5 lands on
            // the main part.
            Host.MouseClick(font, 45, 5);
            // The handler records PopupOpened at each host update, and ExecuteMso raises one after
            // running Bold. The value starts true, so a false value shows both that the update
            // happened and that the popup was already closed.
            bool popupOpenAtCommand = true;
            host.Excel.CommandBars.OnUpdate += (sender, e) => popupOpenAtCommand = font.PopupOpened;
            Host.Click(host.Item(font, "Bold"));
            Assert.True(host.Excel.CommandBars.GetPressedMso("Bold"));
            Assert.False(popupOpenAtCommand);
        }
    }

    [Fact]
    public void DropDowns_MainPartRunsCommandArrowOpensPopupItemRunsAndCloses()
    {
        using (var host = new Host())
        {
            host.Excel.AddWorkbook();
            var align = host.DropDown("AlignCenter");
            Host.MouseClick(align, 5, 5);
            Assert.True(host.Excel.CommandBars.GetPressedMso("AlignCenter"));
            Assert.False(align.PopupOpened);

            Host.MouseClick(align, 45, 5);
            Assert.True(align.PopupOpened);
            // The popup opens in screen coordinates directly below the drop-down's bottom-left
            // corner.
            Assert.Equal(align.PointToScreen(new Point(0, align.Height)), align.PopupForm.Location);
            Host.Click(host.Item(align, "AlignLeft"));
            Assert.True(host.Excel.CommandBars.GetPressedMso("AlignLeft"));
            Assert.False(align.PopupOpened);

            Host.MouseClick(align, 45, 5);
            var borders = host.DropDown("BordersMoreDialog");
            // Opening a second drop-down closes the first one's popup.
            Host.MouseClick(borders, 45, 5);
            Assert.False(align.PopupOpened);
            // A press inside the popup keeps it open; a press on the main window closes it.
            Host.PressOn(borders.PopupForm, host.Item(borders, "BorderNone"));
            Assert.True(borders.PopupOpened);
            Host.PressOn(borders.PopupForm, host.Excel.MainWindow);
            Assert.False(borders.PopupOpened);

            // Toolbar[20] has no idMso, and unlike AlignCenter, a click on its main part at x = 5
            // opens its popup.
            var help = (ToolbarDropDown)host.Toolbar[20];
            Host.MouseClick(help, 5, 5);
            Assert.True(help.PopupOpened);
        }
    }

    [Fact]
    public void States_ControlsMirrorHostAfterEachUpdate()
    {
        using (var host = new Host())
        {
            host.Excel.AddWorkbook();
            var font = host.DropDown("FormatCellsFontDialog");
            // The first popup control holds the font-name combo box as its first child; the second
            // popup control is the font-size drop-down.
            var nameBox = (ComboBoxEdit)font.PopupForm.PopupControls[0].Controls[0];
            string fontName = (string)nameBox.Items[0];
            // Every call below raises the host's update event, and the toolbar mirrors the host's
            // state after each one.
            host.Excel.CommandBars.SetEnabled("FormatPainter", false);
            host.Excel.CommandBars.SetEnabled("Paste", false);
            host.Excel.CommandBars.ExecuteMso("Bold");
            host.Range.Font.Name = fontName;
            host.Range.Font.Size = 14.0;

            Assert.False(host.Toolbar[1].Enabled);
            Assert.True(host.DropDown("Paste").Enabled);
            Assert.True(host.Item(font, "Bold").Pressed);
            Assert.False(host.Item(font, "Italic").Pressed);
            Assert.Equal(fontName, nameBox.EditValue);
            // The mirrored size is a decimal (14m), while the range keeps the double 14.0 it was
            // given. The next line checks that mirroring writes nothing back to the range.
            Assert.Equal(14m, ((ToolbarFontSizeDropDown)font.PopupForm.PopupControls[1]).FontSize);
            Assert.Equal(14.0, host.Range.Font.Size);
        }
    }

    [Fact]
    public void NumberFormats_ItemWritesItsFormatAndLastItemOpensDialog()
    {
        using (var host = new Host())
        {
            host.Excel.AddWorkbook();
            var formats = host.DropDown("FormatCellsNumberDialog");
            Host.MouseClick(formats, 45, 5);
            // Number-format items are found by their Tag, here the format text itself.
            Host.Click(host.Item(formats, "0.00%"));
            Assert.Equal("0.00%", host.Range.NumberFormat);
            Assert.False(formats.PopupOpened);

            Host.MouseClick(formats, 45, 5);
            // The last item runs FormatCellsNumberDialog, which the stub prints, and leaves the
            // format unchanged.
            Host.Click(formats.PopupForm.PopupControls.Last());
            Assert.Contains("ExecuteMso FormatCellsNumberDialog", host.Output.ToString());
            Assert.Equal("0.00%", host.Range.NumberFormat);
        }
    }

    [Fact]
    public void FontName_ChoiceSetsSelectionFont()
    {
        using (var host = new Host())
        {
            host.Excel.AddWorkbook();
            var nameBox = (ComboBox)host.DropDown("FormatCellsFontDialog").PopupForm.PopupControls[0].Controls[0];
            // Choosing the last font name writes that same item to the selection's Font.Name.
            Host.Choose(nameBox, nameBox.Items.Count - 1);
            Assert.Equal(nameBox.Items[nameBox.Items.Count - 1], host.Range.Font.Name);
        }
    }

    [Fact]
    public void FontSize_ChoiceSetsSelectionSize()
    {
        using (var host = new Host())
        {
            host.Excel.AddWorkbook();
            var sizeBox = (ComboBox)host.DropDown("FormatCellsFontDialog").PopupForm.PopupControls[1].Controls[0];
            // IndexOf(20) finds only an item that is the int 20. The chosen size reaches the range
            // as the decimal 20m.
            Host.Choose(sizeBox, sizeBox.Items.IndexOf(20));
            Assert.Equal(20m, host.Range.Font.Size);
        }
    }

    [Fact]
    public void Colors_MainPartAppliesSavedColourAndPickerAppliesAndSavesChosenOne()
    {
        // Set before the host is created, so the colour buttons start with these saved colours.
        Settings.Default.LastFillColor = Color.Red;
        Settings.Default.LastTextColor = Color.Blue;
        using (var host = new Host())
        {
            host.Excel.AddWorkbook();
            var font = host.DropDown("FormatCellsFontDialog");
            var fill = (ToolbarColorButton)host.Item(font, "CellFillColorPicker");
            Host.MouseClick(fill, 5, 5);
            // 255 is the OLE value of Color.Red, since OLE colours store blue, green and red from
            // high byte to low.
            Assert.Equal(255, host.Range.Interior.Color);
            Host.MouseClick(host.Item(font, "FontColorPicker"), 5, 5);
            Assert.Equal(ColorTranslator.ToOle(Color.Blue), host.Range.Font.Color);

            // x = 50 is past the main part, so the picker popup opens instead of applying the
            // colour.
            Host.MouseClick(fill, 50, 5);
            Assert.True(fill.PopupOpened);
            Assert.Equal(60, fill.PopupForm.ThemeColors.Length);
            Assert.Equal(10, fill.PopupForm.StandardColors.Length);
            // x works out to 2 + 34 + 8 = 44. The test expects the swatch under (44, 140) to be
            // Orange, and picking it to close the popup.
            Host.MouseClick(fill.PopupForm, 2 + 17 * 2 + 8, 140);
            Assert.False(fill.PopupOpened);
            Assert.Equal(Orange, fill.Color);
            Assert.Equal(ColorTranslator.ToOle(Orange), host.Range.Interior.Color);
        }
        // Reload discards values that were never saved. Orange appearing in the next host
        // therefore shows that the picker saved its choice.
        Settings.Default.Reload();
        using (var host = new Host())
        {
            host.Excel.AddWorkbook();
            Assert.Equal(Orange, ((ToolbarColorButton)host.Item(host.DropDown("FormatCellsFontDialog"), "CellFillColorPicker")).Color);
        }
    }

    [Fact]
    public void HelpMenu_AboutShowsNameAndVersionHelpPrintsLinkSupportOpensMail()
    {
        using (var host = new Host())
        {
            host.Excel.AddWorkbook();
            var help = (ToolbarDropDown)host.Toolbar[20];
            Host.MouseClick(help, 5, 5);
            Host.Click(host.Item(help, "About"));
            // The About form is found among the open forms by its title. Its first control holds
            // the product name and the assembly version.
            var about = Application.OpenForms.OfType<EXForm>().Single(f => f.Text.StartsWith("About"));
            Assert.Contains(strings.ProductName, about.Controls[0].Text);
            Assert.Contains(typeof(AddinModule).Assembly.GetName().Version.ToString(), about.Controls[0].Text);
            about.Close();
            Host.Click(host.Item(help, "Help"));
            // Help prints its link to the console, which Host captures in Output.
            Assert.Contains("Help: " + strings.ProductHelpLink, host.Output.ToString());
            // The Win32Exception from Support reaches the test unwrapped because Host.call
            // rethrows the inner exception.
            Assert.Throws<Win32Exception>(() => Host.Click(host.Item(help, "Support")));
        }
    }

    [Fact]
    public void Unload_DisposesTaskPanes()
    {
        // No using block here, so the pane can be checked after Dispose has run OnDisconnection
        // and disposed the window.
        var host = new Host();
        host.Excel.AddWorkbook();
        var pane = host.Pane;
        host.Dispose();
        Assert.True(pane.IsDisposed);
    }
}
