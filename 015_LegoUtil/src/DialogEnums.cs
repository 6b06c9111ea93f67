/*
 * Enumerations of user answers and dialog kinds, numbered from zero in listed order.
 */
namespace Lego.Util
{
    public enum ResponseFromUser
    {
        /// <summary>
        /// Value 0, so a default ResponseFromUser is Yes.
        /// </summary>
        Yes,
        No,
        Cancel,
        OK,
        Continue
    }

    public enum DialogType
    {
        InfoOK,
        InfoYesNo,
        InfoOKCancel,
        WarnOK,
        WarnYesNo,
        WarnOKCancel,
        Info,
        Warning,
        Error,
        Question,
        Confirmation,
        eInformationWithContinue,
        ErrorLeakSensor
    }
}
