/*
 * Holds one collected unit to import, with its files, tree location, type and the set of other
 * units it depends on. The constructor requires the main file, and the SCL file if one is given,
 * to exist on disk. DetectAndRemoveCirularDependancy strips every edge that leads back to the unit
 * it starts from, then clears the visit flags it set. This leaves the graph ready for the next
 * unit's pass.
 */
namespace GenericUnits.CodeImporters {
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class ResolverPOU {
        /// <summary>
        /// Visit marker for one traversal. It is set during removal and cleared by the matching
        /// reset pass, which must follow before another root is processed.
        /// </summary>
        private bool CircularDetectionDone;

        public String POUFilePath { get; private set; }
        public String POUSclFilePath { get; private set; }
        public String[] POUVirtualLocation { get; private set; }
        public String POUName { get; private set; }
        public UnitType POUType { get; private set; }
        public HashSet<ResolverPOU> POUDependancies { get; 
            private set; }

        public ResolverPOU(String filePath, String[] virtualLocation, String name, UnitType type, String sclFilePath = null) {
            if(String.IsNullOrEmpty(filePath) || String.IsNullOrEmpty(name) || virtualLocation == null) {
                throw new InvalidOperationException("Neither filepath, virtualLocation nor name can be empty");
            }
            if(!File.Exists(filePath)) {
                throw new InvalidOperationException("File path " + filePath + " does not exist");
            }
            if(sclFilePath != null && !File.Exists(sclFilePath)) {
                throw new InvalidOperationException("File path " + sclFilePath + " does not exist");
            }
            POUFilePath = filePath;
            POUSclFilePath = sclFilePath;
            POUVirtualLocation = virtualLocation;
            POUName = name;
            POUType = type;
            POUDependancies = new HashSet<ResolverPOU>();
            CircularDetectionDone = false;
        }

        /// <summary>
        /// Detect and remove any cirular dependancy for the resolution to work properly
        /// </summary>
        public void DetectAndRemoveCirularDependancy() {
            DetectAndRemoveCirularDependancy(this);
            DetectAndRemoveCirularDependancyDone();
        }

        /// <summary>
        /// Depth-first walk from the root, with candidate fixed to that root. Each reached unit
        /// keeps every dependency except candidate and recurses into the kept ones. The flag makes
        /// each unit visited once, so cycles that avoid the root still end. For example, with A→B
        /// and B→A, starting at A, B drops its edge to A and A keeps B.
        /// </summary>
        protected void DetectAndRemoveCirularDependancy(ResolverPOU candidate) {
            if(!CircularDetectionDone) {
                CircularDetectionDone = true;
                HashSet<ResolverPOU> cleanedPous = new HashSet<ResolverPOU>();
                foreach(ResolverPOU dependancy in POUDependancies) {
                    if(candidate != dependancy) {
                        cleanedPous.Add(dependancy);
                        dependancy.DetectAndRemoveCirularDependancy(candidate);
                    }
                }
                // The set is replaced only when an edge was dropped, because only then does the
                // count differ.
                if(cleanedPous.Count != POUDependancies.Count) {
                    POUDependancies = cleanedPous;
                }
            }
        }

        /// <summary>
        /// Walks the cleaned dependency sets and clears flags. It stops at units already cleared,
        /// so cycles terminate here too.
        /// </summary>
        protected void DetectAndRemoveCirularDependancyDone() {
            if(CircularDetectionDone) {
                CircularDetectionDone = false;
                foreach(ResolverPOU pou in POUDependancies) {
                    pou.DetectAndRemoveCirularDependancyDone();
                }
            }
        }
    }
}
