/*
 * Command-line entry that reads a part file, names the output after it and runs the check and main
 * process that suit its profile. Run puts the solid name and folder into both parameter sets, then
 * picks the rectangular or round path by profile type; the main process runs only when CheckParm
 * returns OK.
 */
using System;
using System.IO;
using ErrorCode;

namespace TeklaPlugin
{
    ///<summary>does the host's part: hands a part file's part to MainProcess, which writes its .solid file</summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: mono Example.exe <part file> <folder for the .solid file>");
                return 2;
            }
            // For example, data/pipe1.part gives pipe1, so with the folder out the printed path is
            // out/pipe1.solid.
            string solidName = Path.GetFileNameWithoutExtension(args[0]);
            Error.CodePage code = Run(PartFile.Read(args[0]), solidName, args[1]);
            Console.WriteLine("code " + (int)code);
            // Exit codes are 2 for bad usage, 1 for any non-OK code, and 0 with the path printed.
            if (code != Error.CodePage.OK)
                return 1;
            Console.WriteLine(Path.Combine(args[1], solidName + ".solid"));
            return 0;
        }

        public static Error.CodePage Run(PartFile partFile, string solidName, string savedPath)
        {
            MainProcess mainProcess = new MainProcess();
            partFile.m_rpipParm.m_solidName = partFile.m_rectpipParm.m_solidName = solidName;
            partFile.m_rpipParm.m_savedPath = partFile.m_rectpipParm.m_savedPath = savedPath;
            Error.CodePage code;
            // Any profile type other than RECTANGLE, including UNKOWN, takes the round-pipe path.
            if (mainProcess.GetProfileType(partFile.m_part) == EProfileType.RECTANGLE)
            {
                code = partFile.m_rectpipParm.CheckParm();
                if (code == Error.CodePage.OK)
                    code = mainProcess.MainProcessOneRectPip(partFile.m_rectpipParm, partFile.m_machineParm, partFile.m_beam);
            }
            else
            {
                code = partFile.m_rpipParm.CheckParm();
                if (code == Error.CodePage.OK)
                    code = mainProcess.MainProcessOneRPip(partFile.m_rpipParm, partFile.m_machineParm, partFile.m_beam);
            }
            return code;
        }
    }
}
