namespace GenericUnits.CodeImporters {
    using System;
    using System.Collections.Generic;

    public abstract class GenericResolver {
        public List<ResolverPOU> Collected { get; private set; }

        public GenericResolver() {
            Collected = new List<ResolverPOU>();
        }

        /// <summary>
        /// Retrieve a pou with the given name including all the known other POUs
        /// </summary>
        /// <param name="name">The POU name</param>
        /// <returns>A matching POU or null if there is no corresponding item</returns>
        public ResolverPOU GetPOUByName(String name) {
            foreach(ResolverPOU currentPou in Collected) {
                if(currentPou.POUName.Equals(name)) {
                    return currentPou;
                }
            }
            // Try with case insensitive in case the above failed
            foreach(ResolverPOU currentPou in Collected) {
                if(currentPou.POUName.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                    return currentPou;
                }
            }
            return null;
        }

        /// <summary>
        /// Collect a POU given its parameters for the further resolution
        /// </summary>
        /// <param name="filePath">The path to the POU file</param>
        /// <param name="virtualLocation">The POU virtual location (i.e. AbstractCodeHierarchy path)</param>
        /// <param name="name">The name of the POU</param>
        /// <param name="type">The type of the POU</param>
        /// <param name="sclFilePath">The path to the sclFile if any</param>
        public void Collect(String filePath, String[] virtualLocation, String name, UnitType type, String sclFilePath = null) {
            Collected.Add(new ResolverPOU(filePath, virtualLocation, name, type, sclFilePath));
        }

        /// <summary>
        /// Try to resolve all the POU dependancies (superior and inferior) using the ResolveImplementation method
        /// </summary>
        public void Resolve() {
            foreach(ResolverPOU pou in Collected) {
                // Retrieve the name of the dependancies
                List<String> dependanciesName = ResolveImplementation(pou.POUFilePath, pou.POUSclFilePath, pou.POUType);
                if(dependanciesName != null && dependanciesName.Count > 0) {
                    foreach(String dependancyName in dependanciesName) {
                        ResolverPOU dependancyPOU = GetPOUByName(dependancyName); // Retrieve the corresponding POU with the name
                        if(dependancyPOU != null && dependancyPOU != pou) {
                            pou.POUDependancies.Add(dependancyPOU);
                        }
                    }
                }
            }
            // Detect and removing circular dependancies
            foreach(ResolverPOU pou in Collected) {
                pou.DetectAndRemoveCirularDependancy();
            }
        }

        /// <summary>
        /// Abstract function which should be implemented by the device specific codes. It allow to resolve the POUs dependancies
        /// Detection is based on the provided POU file path and the selected pou unit type
        /// </summary>
        /// <param name="filePath">The path to the POU file</param>
        /// <param name="type">The type of the POU</param>
        /// <returns>A list of parameters corresponding to the name of the required POUs by the one processed</returns>
        public abstract List<String> ResolveImplementation(String filePath, String sclFilePath, UnitType type);

        /// <summary>
        /// Retrieve a sorted list of POUs based on the detected dependancies. This method should be called after calling Resolve
        /// </summary>
        /// <returns>A POU list which can be enumerated as with a classical list</returns>
        public ResolverPOUList GetResolvedPOUsList() {
            ResolverPOUList list = new ResolverPOUList(3);
            foreach(ResolverPOU pou in Collected) {
                list.Add(pou);
            }
            return list;
        }
    }

    class DefaultResolver : GenericResolver {
        public override List<string> ResolveImplementation(String filePath, String sclFilePath, UnitType type) {
            return null; // Default resolver does not have any resolution ability
        }
    }
}  
