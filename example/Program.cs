// The library's example caller over a stand-in workbench (see ExampleProject.cs): not a part of GenericUnits
using System;

namespace Example
{
    public static class Program
    {
        /// <param name="args">
        /// args = {"PROJECT_PATH", "ZIP_PATH"} imports the zip into the project
        /// otherwise the arguments of GenericUnits.CodeExporters.DefaultEntryPoint (export, opennessdir, about)
        /// </param>
        public static void Main(string[] args)
        {
            if (args.Length == 2)
                GenericUnits.CodeImporters.DefaultEntryPoint.Main(args, new ExampleImporter(), new ExampleResolver());
            else
                GenericUnits.CodeExporters.DefaultEntryPoint.Main(args, new ExampleExporter());
        }
    }
}
