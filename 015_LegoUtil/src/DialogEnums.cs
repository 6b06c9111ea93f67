namespace Lego.Util
{
    public enum ResponseFromUser
    {
        Yes,
        No,
        Cancel,
        OK
    }

    /// <summary>
    /// Each name pairs a severity, Info or Warn, with its button set.
    /// </summary>
    public enum DialogType
    {
        InfoOK,
        InfoYesNo,
        InfoOKCancel,
        WarnOK,
        WarnYesNo,
        WarnOKCancel
    }
}
