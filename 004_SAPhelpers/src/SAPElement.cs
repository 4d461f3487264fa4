namespace SAPhelpers
{
    /// <summary>
    /// The wrapper of any component that is not a table control: a text field, a table cell, a
    /// label or a container. Its text can be read and set.
    /// </summary>
    public class SAPElement : SAPBase, ISAPText
    {
        public SAPElement(SAPFEWSELib.GuiFrameWindow window, SAPFEWSELib.GuiComponent component) : base(window, component)
        {
        }

        public override SAPType IsSAPType => SAPType.SAPElement;

        public string GetText() => Text;

        public void SetText(string value)
        {
            try
            {
                ((SAPFEWSELib.GuiVComponent)Interop).Text = value;
            }
            catch (System.Exception ex)
            {
                ErrorMessage = ex.Message;
            }
        }
    }
}
