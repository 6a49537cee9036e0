/*
 * xUnit tests that drive the add-in through a Host wrapping a simulated Excel, covering start-up
 * checks, ribbon loading, toolbar drop-downs, the More Colors dialog, theme colours and MSOUtils
 * fallbacks. Each test builds a Host in a using block, so the Host is disposed when the test ends.
 * Host.OnModal installs a handler for modal forms while its returned scope lives, so it must be
 * entered before the action that shows the form.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.AddIns.xlSmartToolbar;
using AddinExpress.AddIns.xlSmartToolbar.Localization;
using Microsoft.Office.Interop.Excel;
using Xunit;

/// <summary>The rules and branches that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void StartUp_UnsupportedVersionWarnsWithProductAndVersionAndNeverShowsPane()
    {
        // The modal handler is entered before the Host is built, so any form shown during start-up
        // is closed instead of blocking the test.
        using (Host.OnModal(form => form.Close()))
        using (var host = new Host(version: "11.0"))
        {
            host.Excel.AddWorkbook();
            host.Excel.OpenWorkbook();
            Assert.Null(host.Pane);
            // The message carries the add-in assembly's version rather than Excel's "11.0", so the
            // expected text is built from that assembly too.
            string version = typeof(AddinModule).Assembly.GetName().Version.ToString();
            Assert.Contains("Warning: " + string.Format(messages.NotSupportVersionFormat, strings.ProductName, version), host.Output.ToString());
        }
    }

    [Fact]
    public void StartUp_AutomationGetsNeitherWarningNorPane()
    {
        // Same old version, but with userControl false, so neither the warning nor a pane may
        // appear.
        using (Host.OnModal(form => form.Close()))
        using (var host = new Host(version: "11.0", userControl: false))
        {
            host.Excel.AddWorkbook();
            Assert.Null(host.Pane);
            Assert.DoesNotContain("Warning", host.Output.ToString());
        }
    }

    [Theory, InlineData(true), InlineData(false)]
    public void StartUp_FirstOpenedWorkbookRestoresSavedPane(bool paneVisible)
    {
        using (var host = new Host(paneVisible: paneVisible))
        {
            host.Excel.OpenWorkbook();
            // A null pane counts as not visible, so the false case passes whether the pane was
            // never created or was created hidden.
            Assert.Equal(paneVisible, host.Pane != null && host.Pane.Visible);
        }
    }

    [Fact]
    public void Load_HighDpiTakes48PixelImageAndNarrowWindowShortTabCaption()
    {
        // 144 dpi is 150% of 96, which should select the 48-pixel image for the third ribbon
        // control; the 800-pixel window should select the short tab caption.
        using (var host = new Host(dpi: 144, windowWidth: 800))
        {
            var buttons = host.Excel.Ribbon.Controls.Cast<Button>().ToArray();
            Assert.Equal(ui.ribbonTabShort, buttons[0].Text);
            Assert.Equal(48, buttons[2].Image.Width);
        }
    }

    [Fact]
    public void RibbonButton_LeavesMinimisedRibbonMinimised()
    {
        using (var host = new Host(paneVisible: false))
        {
            host.Excel.AddWorkbook();
            host.Excel.CommandBars.ExecuteMso("MinimizeRibbon");
            Host.Click(host.Excel.Ribbon.Controls[2]);
            // A ribbon height under 70 is taken to mean the ribbon stayed minimised after the
            // click.
            Assert.True(host.RibbonHeight < 70);
        }
    }

    [Fact]
    public void NonRangeSelection_FormatFontSizeAndColoursLeaveItAloneAndRangeGetsNextFormat()
    {
        using (var host = new Host())
        {
            host.Excel.AddWorkbook();
            var range = host.Range;
            var formats = host.DropDown("FormatCellsNumberDialog");
            var font = host.DropDown("FormatCellsFontDialog");
            var nameBox = (ComboBox)font.PopupForm.PopupControls[0].Controls[0];
            // Selecting a chart makes the selection a non-range, so every control used below must
            // leave the range at its defaults.
            host.Excel.Selection = "Chart 1";

            Host.MouseClick(formats, 45, 5);
            Host.Click(host.Item(formats, "0.00%"));
            Host.Choose(nameBox, nameBox.Items.Count - 1);
            Host.Choose((ComboBox)font.PopupForm.PopupControls[1].Controls[0], 0);
            Host.MouseClick(host.Item(font, "CellFillColorPicker"), 5, 5);
            Host.MouseClick(host.Item(font, "FontColorPicker"), 5, 5);
            // Expected defaults: General format, Calibri 11, black font (0) and white fill
            // (16777215, which is 0xFFFFFF).
            Assert.Equal(new object[] { "General", "Calibri", 11.0, 0, 16777215 },
                new[] { range.NumberFormat, range.Font.Name, range.Font.Size, range.Font.Color, range.Interior.Color });

            host.Excel.Selection = range;
            Host.MouseClick(formats, 45, 5);
            Host.Click(host.Item(formats, "0.00%"));
            Assert.Equal("0.00%", range.NumberFormat);
        }
    }

    [Fact]
    public void MoreColors_OkAppliesChosenColourAndRestoresSlotCancelChangesNothing()
    {
        using (var host = new Host())
        {
            var workbook = host.Excel.AddWorkbook();
            // Palette slot 32 gets a marker value so the test can check that More Colors puts the
            // slot back after use.
            workbook.set_Colors(32, 12345);
            var fill = (ToolbarColorButton)host.Item(host.DropDown("FormatCellsFontDialog"), "CellFillColorPicker");
            var dialog = host.Excel.Dialogs[XlBuiltInDialog.xlDialogEditColor].ColorDialog;
            var green = Color.FromArgb(255, 0, 128, 0);

            Host.MouseClick(fill, 50, 5);
            // The handler plays the user: it sets the dialog colour and closes it with OK.
            using (Host.OnModal(form => { dialog.Color = green; form.DialogResult = DialogResult.OK; }))
                Host.MouseClick(fill.PopupForm, 50, 160);
            // ToOle gives BGR order, so green (0,128,0) becomes 0x008000, which is 32768.
            Assert.Equal(ColorTranslator.ToOle(green), host.Range.Interior.Color);
            Assert.Equal(12345, workbook.get_Colors(32));

            Host.MouseClick(fill, 50, 5);
            using (Host.OnModal(form => { dialog.Color = Color.Blue; form.DialogResult = DialogResult.Cancel; }))
                Host.MouseClick(fill.PopupForm, 50, 160);
            // After Cancel the button still shows green, and blue reaches neither the range nor
            // the slot.
            Assert.Equal(green.ToArgb(), fill.Color.ToArgb());
            Assert.Equal(ColorTranslator.ToOle(green), host.Range.Interior.Color);
            Assert.Equal(12345, workbook.get_Colors(32));
        }
    }

    [Fact]
    public void ThemeColors_BaseColoursThenVariantsByLuminance()
    {
        Color[] colors = ExcelThemeColorHelper.GetThemeColors();
        // Column c reads rows 1 to 5 of a ten-wide grid at index row*10+c, so column 4 reads 14,
        // 24, 34, 44 and 54; the mask drops alpha.
        Func<int, int[]> column = c => Enumerable.Range(1, 5).Select(row => colors[row * 10 + c].ToArgb() & 0xFFFFFF).ToArray();
        Assert.Equal(new[] { 0xFFFFFF, 0x000000, 0xE7E6E6, 0x44546A, 0x4472C4, 0xED7D31, 0xA5A5A5, 0xFFC000, 0x5B9BD5, 0x70AD47 },
            colors.Take(10).Select(c => c.ToArgb() & 0xFFFFFF));
        // Column 0 holds the white base colour, and its variants darken from 0xF2F2F2 to 0x808080.
        Assert.Equal(new[] { 0xF2F2F2, 0xD9D9D9, 0xBFBFBF, 0xA6A6A6, 0x808080 }, column(0));
        Assert.Equal(new[] { 0xDAE3F3, 0xB4C7E7, 0x8FAADC, 0x2F5597, 0x203864 }, column(4));
    }

    [Fact]
    public void MSOUtils_FailureReportsEnabledAndNotPressed()
    {
        // A null first argument makes the lookup fail, and the fallback must report enabled and
        // not pressed.
        Assert.True(MSOUtils.GetEnabled(null, "Bold"));
        Assert.False(MSOUtils.GetPressed(null, "Bold"));
    }
}
