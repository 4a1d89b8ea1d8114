/*
 * Writes a help file, README.txt, with the program's FAQ, its command-line arguments and the IDs
 * of its toggle buttons, then opens it in Notepad. Most of the text is fixed. The version header
 * and the button list are read at run time from MainWindow, so the main window and its privacy
 * grid must already exist when MakeFile is called. The file name is relative, so it lands in the
 * process's current directory, and any existing copy is overwritten.
 */
using System.IO;
using System.Windows;
using PELRETEC.Controls;

namespace PELRETEC.Helpers
{
    /// <summary>
    /// Holds no state of its own, so every MakeFile call rebuilds the whole file from scratch.
    /// </summary>
    public class HelperReadMe
    {
        public void MakeFile()
        {
            // The writer is also disposed when an exception ends the writing.
            using StreamWriter reader = new StreamWriter("README.txt");
            // The version string comes from the shared helper on MainWindow, and the blank line
            // after it separates the header from the FAQ.
            reader.Write("PELRETEC " + MainWindow.Helper.PELRETEC_Version + "\r\n\r\n");
            // Headings use # marks, and most lines end with two spaces before CRLF, which Markdown
            // reads as a hard line break. The same text therefore reads as plain text and as
            // Markdown.
            reader.Write("# FAQ #\r\n");
            reader.Write("Q: Should I set switches to \"On\" or \"Off\" to block telemetry?  \r\n");
            reader.Write("A: \"On\" means \"Telemetry setting is ON\", \"Off\" means \"Telemetry setting is OFF\". For more info check the descriptions by pressing \"?\" icons.  \r\n");
            reader.Write("Q: After applying all the settings, something stopped working. What should I do?  \r\n");
            reader.Write("A: Do not use Advanced Settings without knowing the purpose of each button, read descriptions. Click the Default button and reboot.  \r\n");
            reader.Write("Q: How to understand that the program works correctly?  \r\n");
            reader.Write("A: Every switch in PELRETEC reflects to original places in gpedit.msc, services.msc, taskschd.msc, wf.msc.  \r\n");
            reader.Write("Q: I disabled everything in PELRETEC and now \"Night Light\" doesn't work. How can I fix that?  \r\n");
            reader.Write("A: Enable \"Connected Devices Platform User Service\" and restart your PC.  \r\n");
            reader.Write("Q: Skype stopped working. What should I do?  \r\n");
            reader.Write("A: Delete the \"Extra rule\" in the blocker.  \r\n");
            reader.Write("Q: My microphone stopped working. What should I do?  \r\n");
            reader.Write("A: Open Advanced Settings, turn on \"Let Windows apps access the microphone\".  \r\n");
            reader.Write("Q: I found an error in the Blocker rules.  \r\n");
            reader.Write("A: Currently we provide only the GUI for the 3rd party IP list, for any issue please contact the IP list creator.  \r\n");
            reader.Write("Q: I uninstalled the program from the Windows Store. Now I want to restore it.  \r\n");
            reader.Write("A: Reinstall it from the Windows Store. Or use PowerShell and Google.  \r\n");
            reader.Write("Q: I deleted the Windows Store, PowerShell does not help. How can I restore it?  \r\n");
            reader.Write("A: Use the instruction from this link: https://github.com/sample-user/LTSB-Add-MicrosoftStore  \r\n");
            reader.Write("\r\n");
            reader.Write("# Arguments #\r\nNote: Case sensitive.  \r\n\r\n");
            reader.Write("### App arguments ###\r\n");
            // Each argument gets two lines: its name as typed, then its description, both ended
            // with two spaces and CRLF.
            reader.Write("-help  \r\nCreate README.txt file.  \r\n");
            reader.Write("-install  \r\nInstall the app to Environment Variables for current user.  \r\n");
            reader.Write("-install \"all\"  \r\nInstall the app to Environment Variables for all users.  \r\n");
            reader.Write("-multipleInstances  \r\nBypass \"single instance of the app\" check.  \r\n");
            reader.Write("-nosplash  \r\nHide Splashscreen.  \r\n");
            reader.Write("-nowarnOS  \r\nHide OS compatibility warning. DO IT AT YOUR OWN RISK!  \r\n");
            reader.Write("-proxy  \r\nGet rule updates via proxy. Example: -proxy \"127.0.0.1:8080\", -proxy \"\" - go offline.  \r\n");
            reader.Write("-locale  \r\nForce localization culture. Localization.ini required. Example: -locale \"en-US\"  \r\n");
            reader.Write("-restorePoint  \r\nCreate a Restore Point.  \r\n");
            reader.Write("-dumpRules  \r\nCopy Blocker rules to \"rules.txt\". App's folder by default.  \r\n");
            reader.Write("-dumpRules \"Path\"  \r\nCustom path. No backslash at the end required. Example: -dumpRules \"C:\\folder\"  \r\n");
            reader.Write("-wfpOnly  \r\nIgnore \"Windows Defender Firewall\" and use WFP only.  \r\n");
            reader.Write("-saveState  \r\nSave current state to a bat file.  \r\n");
            reader.Write("-close  \r\nQuit program after arguments execution.  \r\n\r\n");
            reader.Write("### Tab arguments ###\r\n");
            reader.Write("-reg4gp  \r\nUse registry for Group Policy instead of group policy objects.  \r\n");
            reader.Write("-pro  \r\nUnlocks Experimental list.  \r\n");
            reader.Write("-showAppxErrors  \r\nShow errors during Apps Tab setup.  \r\n");
            reader.Write("-noMOcheck  \r\nDo not check MS Office installation. Show GP anyway.  \r\n");
            reader.Write("-nofw  \r\nBypass Blocker Tab loading.  \r\n");
            reader.Write("-noappx  \r\nBypass Apps Tab loading.  \r\n\r\n");
            reader.Write("### Button arguments ###\r\nNote: Priority order.  \r\n\r\n");
            reader.Write("-default  \r\nSwitch everything to default. *Doesn't restore Windows Store Apps.  \r\n");
            reader.Write("-privacyAll  \r\nSwitch everything to full privacy (All switches + All blocker rules). *Doesn't remove Windows Store Apps.  \r\n");
            reader.Write("-recommended  \r\nSwitch recommended settings. (Base Privacy switches + \"Telemetry\" blocker rule).  \r\n");
            // The -privacy and -revert entries take a space-separated list of the IDs printed in
            // the list of buttons at the end of the file.
            reader.Write("-privacy \"\"  \r\nSwitch list of buttons to privacy. Example: -privacy \"GP1 GP2 Service2 Scheduler3 bExtra Misc1\"  \r\nFull list of buttons below.  \r\n");
            reader.Write("-revert \"\"  \r\nRevert list of buttons to default state. Example: -revert \"GP1 GP2 Service2 Scheduler3 bExtra Misc1\"  \r\nFull list of buttons below.  \r\n\r\n");
            reader.Write("### Advanced Button arguments ###\r\n");
            reader.Write("-security  \r\nCheck \"Set Telemetry to Security level\". (Windows 10 Enterprise and LTSB/LTSC)  \r\n");
            reader.Write("-includeAdv  \r\nCheck \"Include All Advanced settings\". (Windows 10)  \r\n");
            reader.Write("-defender \"\"  \r\nEnable/disable Windows Defender Firewall. Example: -defender \"on\", -defender \"off\"  \r\n");
            reader.Write("-wfp \"\"  \r\nEnable/disable Windows Filtering Platform. Example: -wfp \"on\", -wfp \"off\"  \r\n\r\n");
            reader.Write("### List of buttons ###\r\n");
            // A switch is listed only when its wrapper is not Collapsed, so switches removed from
            // the window's layout are left out of the help too. A Hidden wrapper still gets
            // listed. Each entry reads "* Id - Header", e.g. a switch with Id GP1 gives a line
            // starting "* GP1 - ".
            foreach (PelretecSwitch switchToggle in MainWindow.PrivacyGrid.PrivacyFunc.RecommendedAutomationList)
            {
                if (switchToggle.SwitchWrap.Visibility != Visibility.Collapsed)
                {
                    reader.Write("* " + switchToggle.Id + " - " + switchToggle.Header + "\r\n");
                }
            }
            // A bare "* " line separates the recommended switches from the advanced ones. The next
            // such line separates the advanced switches from the blocker entries.
            reader.Write("* \r\n");
            foreach (PelretecSwitch switchToggle in MainWindow.PrivacyGrid.PrivacyFunc.AdvancedAutomationList)
            {
                if (switchToggle.SwitchWrap.Visibility != Visibility.Collapsed)
                {
                    reader.Write("* " + switchToggle.Id + " - " + switchToggle.Header + "\r\n");
                }
            }
            reader.Write("* \r\n");
            // The three blocker IDs are fixed text, not read from a list, so they are written
            // whatever the visibility of the switches.
            reader.Write("* bTelemetry - Block Telemetry\r\n");
            reader.Write("* bExtra - Block Extra\r\n");
            reader.Write("* bUpdate - Block Update\r\n");
            // Close flushes and releases the file before Notepad opens it. The using declaration
            // alone would dispose the writer only when MakeFile returns, which is after OpenFile
            // has run.
            reader.Close();
            OpenFile();
        }

        private void OpenFile()
        {
            // Passes the same bare file name that MakeFile wrote, through the shared helper's
            // RunCommand.
            MainWindow.Helper.RunCommand("notepad.exe", "README.txt", false);
        }
    }
}
