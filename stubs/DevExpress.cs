// Stand-in for the DevExpress editors and skins: ComboBoxEdit is a Windows Forms ComboBox with the
// properties the toolbar sets, and the skin manager keeps the assemblies registered with it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles { Standard, HideTextEditor }
}

namespace DevExpress.XtraEditors
{
    using DevExpress.XtraEditors.Controls;

    public class ComboBoxEdit : ComboBox
    {
        private object editValue;

        public ComboBoxEdit()
        {
            Properties = new RepositoryItemComboBox(this);
        }

        public RepositoryItemComboBox Properties { get; private set; }
        public event EventHandler EditValueChanged;

        public bool IsPopupOpen
        {
            get { return DroppedDown; }
        }

        /// <summary>The value; the list shows the item whose text matches it.</summary>
        public object EditValue
        {
            get { return editValue; }
            set
            {
                if (Equals(editValue, value))
                    return;
                editValue = value;
                SelectedIndex = FindStringExact(Convert.ToString(value));
                if (EditValueChanged != null)
                    EditValueChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            EditValue = SelectedItem;
        }
    }

    public class RepositoryItemComboBox
    {
        private ComboBox box;

        internal RepositoryItemComboBox(ComboBox box)
        {
            this.box = box;
            AppearanceDropDown = new AppearanceObject(box);
            Buttons = new List<EditorButton> { new EditorButton() };
        }

        public ComboBox.ObjectCollection Items
        {
            get { return box.Items; }
        }

        public int DropDownRows
        {
            get { return box.MaxDropDownItems; }
            set { box.MaxDropDownItems = value; }
        }

        public TextEditStyles TextEditStyle
        {
            get { return box.DropDownStyle == ComboBoxStyle.DropDownList ? TextEditStyles.HideTextEditor : TextEditStyles.Standard; }
            set { box.DropDownStyle = value == TextEditStyles.HideTextEditor ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
        }

        /// <summary>
        /// AutoHeight, and the Width of the editor buttons, are only stored in this stub;
        /// DevExpress applies them to the editor's height and to its buttons.
        /// </summary>
        public bool AutoHeight { get; set; }

        public int DropDownItemHeight
        {
            get { return box.ItemHeight; }
            set { box.ItemHeight = value; }
        }

        public AppearanceObject AppearanceDropDown { get; private set; }
        public List<EditorButton> Buttons { get; private set; }
    }

    /// <summary>The font of the drop-down list, which is the combo box's own.</summary>
    public class AppearanceObject
    {
        private Control control;

        internal AppearanceObject(Control control)
        {
            this.control = control;
        }

        public System.Drawing.Font Font
        {
            get { return control.Font; }
            set { control.Font = value; }
        }
    }

    public class EditorButton
    {
        public int Width { get; set; }
    }
}

namespace DevExpress.Skins
{
    public class SkinManager
    {
        private List<Assembly> assemblies = new List<Assembly>();

        public static readonly SkinManager Default = new SkinManager();

        /// <summary>
        /// This stub only keeps the assembly, whereas DevExpress also takes the skins it holds so
        /// that they can be applied.
        /// </summary>
        public void RegisterAssembly(Assembly assembly)
        {
            assemblies.Add(assembly);
        }
    }
}

namespace DevExpress.UserSkins
{
    public class ABSkin2015
    {
    }
}
