/*
 * The start: "remove DEST SOURCE RANGE" or "merge DEST SOURCE...". Prints the Result's message and
 * exits non-zero when the job fails.
 */
using System;
using System.Linq;

namespace SeldaRio
{
    class Program
    {
        public static int Main(string[] args)
        {
            Result res;

            if (args.Length == 4 && args[0] == "remove")
            {
                res = PDF.RemovePages(args[1], args[2], args[3]);
            }
            else if (args.Length >= 2 && args[0] == "merge")
            {
                res = PDF.MergeFiles(args[1], args.Skip(2).ToList());
            }
            else
            {
                Console.WriteLine("usage: remove DEST SOURCE RANGE | merge DEST SOURCE...");
                return 1;
            }

            if (!res.IsSuccess)
            {
                Console.WriteLine(res.Message);
                return 1;
            }

            return 0;
        }
    }
}
