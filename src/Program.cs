/*
 * Entry point: runs Emal on the arguments and exits with its result.
 */
using System;

namespace Emal
{
    public class Program
    {
        static void Main(string[] args)
        {
            var emal = new Emal();
            Environment.Exit(emal.Run(args));
        }
    }
}
