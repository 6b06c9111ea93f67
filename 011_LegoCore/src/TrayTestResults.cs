/*
 * Results of one flow cell's tray check; each Description completes a sentence that begins with
 * the flow cell label.
 */
using System.ComponentModel;

namespace Lego.Core
{
    public enum TrayTestResults { 
        [Description("has the correct tray.")]
        CorrectTray = 0, 
        [Description("is in use but has a blue blocker tray.")]
        UnexpectedBlockingTray = 1, 
        [Description("is not in use and is missing a blue blocker tray.")]
        MissingBlockingTray = 2 
    }
}
