/*
 * Starts the program only when exactly one command-line argument is given, opening ShellCleanForm
 * with it; otherwise it warns with the received arguments and exits.
 */
using System;
using System.Windows.Forms;

namespace WShellClean
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
            if (args.Length != 1)
			{
                string wMsg = "Invalid parameters passed for cleaning.\n\r\n\rInvalid parameters:";
                int parmNum = 1;
                foreach (string parm in args)
                {
                    // Numbers each argument on its own line, so arguments "a b" give "1. a" and
                    // "2. b"; with zero arguments the list stays empty.
                    wMsg += string.Format("\n\r{0}. {1}", parmNum, parm);
                    parmNum++;
                }

                EVVELOR.CMbx.MbxWarn(wMsg);
                
				return;
            }

			Application.Run(new ShellCleanForm(args[0]));
		}
	}
}
