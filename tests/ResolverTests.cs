/*
 * Checks the example resolver's ordering of collected blocks. Each block is written as a small XML
 * file whose calls attribute lists its callees, then it is collected and resolved. The resolved
 * list is handed out, and each block in it is reported as handled or failed. The tests cover the
 * order by dependency count, the retry and drop of failing blocks, and the removal of circular,
 * self and unknown dependencies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using GenericUnits.CodeImporters;
using Xunit;

namespace GenericUnits.Tests
{
    public class ResolverTests : IDisposable
    {
        private readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private readonly GenericResolver Resolver = new ExampleResolver();

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// Collect an exported block which calls the given blocks
        /// </summary>
        private void Collect(string name, UnitType type, string calls = "")
        {
            string _File = Path.Combine(Folder, name + ".xml");
            File.WriteAllText(_File, "<Block name='" + name + "' calls='" + calls + "' />");
            // The folder path given for each block is Blocks followed by the block's own name.
            Resolver.Collect(_File, new[] { "Blocks", name }, name, type);
        }

        /// <summary>
        /// Hand out the resolved list, failing the given blocks each time; returns the names in the order they were handed out
        /// </summary>
        private List<string> HandOut(params string[] failing)
        {
            List<string> _HandedOut = new List<string>();
            ResolverPOUList _List = Resolver.GetResolvedPOUsList();
            // A block marked as failed during the loop comes back later in the same enumeration,
            // which is how retries show up in the handed-out order.
            foreach (ResolverPOU _POU in _List)
            {
                _HandedOut.Add(_POU.POUName);
                if (failing.Contains(_POU.POUName))
                    _List.FailedToHandle(_POU);
                else
                    _List.SucessfullyHandled(_POU);
            }
            return _HandedOut;
        }

        [Fact]
        public void BlocksAreHandedOutByDependencyCountWithDataTypesAndTagTablesHelped()
        {
            // Main calls two blocks, Motor and MotorData one each, and Valve none.
            Collect("Main", UnitType.OB, "Motor, Valve");
            Collect("Motor", UnitType.FB, "MotorData");
            Collect("Valve", UnitType.FC);
            Collect("MotorData", UnitType.UDT, "Valve");

            Resolver.Resolve();

            // Valve comes first with no dependency; MotorData, a data type, comes before Motor
            // though each has one; Main, with two, comes last.
            Assert.Equal(new[] { "Valve", "MotorData", "Motor", "Main" }, HandOut());
        }

        [Fact]
        public void AFailedBlockIsRetriedUntilItsAttemptsAreSpentThenDropped()
        {
            Collect("Main", UnitType.OB, "Motor");
            Collect("Motor", UnitType.FB);
            Resolver.Resolve();

            // Each failure of Motor (0 dependency) adds one to its count, it is dropped past the highest count (1) + 3 attempts + 1
            Assert.Equal(new[] { "Motor", "Main", "Motor", "Motor", "Motor", "Motor", "Motor" }, HandOut("Motor"));
        }

        [Fact]
        public void ResolutionRemovesCircularAndSelfDependenciesAndFindsNamesWhateverTheirCase()
        {
            // VALVE and motor differ in case from the collected names, Motor calls itself, and
            // Pump calls a name that was never collected.
            Collect("Motor", UnitType.FB, "VALVE, Motor");
            Collect("Valve", UnitType.FB, "Pump");
            Collect("Pump", UnitType.FB, "motor, Unknown");

            Resolver.Resolve();

            ResolverPOU _Motor = Resolver.GetPOUByName("Motor"), _Valve = Resolver.GetPOUByName("Valve"), _Pump = Resolver.GetPOUByName("Pump");
            // Motor keeps Valve and Valve keeps Pump; Pump's call back to Motor, which would close
            // the circle, is removed with the unknown name, and Motor's call to itself is removed
            // too.
            Assert.Equal(new[] { _Valve }, _Motor.POUDependancies);
            Assert.Equal(new[] { _Pump }, _Valve.POUDependancies);
            Assert.Empty(_Pump.POUDependancies);
        }
    }
}
