namespace Lego.Widgets.Properties
{
    /// <summary>
    /// Texts of the widgets' XAML.
    /// </summary>
    public static class Resources
    {
        public static string zStage_GroupBox_Title => "Z Stage";
        public static string zStage_Button_Up => "Up";
        public static string zStage_Button_Down => "Down";
        public static string zStage_Label_Z => "Z";
    }
}
