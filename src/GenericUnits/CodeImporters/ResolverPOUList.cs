/*
 * Orders units for import by a score that starts at each unit's dependency count, where lower
 * means tried sooner. The class is its own enumerator: MoveNext never advances, and Current always
 * picks the lowest-scored unit left. The caller drives progress by reporting each attempt, either
 * removing the unit on success or raising its score and lowering its dependencies' scores on
 * failure. A unit that keeps failing is dropped.
 */
namespace GenericUnits.CodeImporters {
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;

    public class ResolverPOUList : IEnumerator<ResolverPOU>, IEnumerable<ResolverPOU> {
        private Dictionary<ResolverPOU, uint> POUsImportabilityIndices;
        private uint MaxPOUImportabilityIndice;
        private uint MinAttemptsAmount;

        public ResolverPOUList(uint minAttemptsAmount) {
            POUsImportabilityIndices = new Dictionary<ResolverPOU, uint>();
            MaxPOUImportabilityIndice = 0;
            // Stored as the argument plus one. For example, 3 becomes 4.
            MinAttemptsAmount = minAttemptsAmount + 1;
        }

        private void UpdateMaxImportabilityIndice(ResolverPOU item) {
            if(POUsImportabilityIndices[item] > MaxPOUImportabilityIndice) {
                MaxPOUImportabilityIndice = POUsImportabilityIndices[item];
            }
        }

        private void HelpTTAndUDTs(ResolverPOU pou) {
            if(pou.POUType == UnitType.TT || pou.POUType == UnitType.UDT) {
                // Tag tables and UDTs get a head start. With MinAttemptsAmount 4, a UDT with 5
                // dependencies scores 1, and one with 4 or fewer scores 0.
                POUsImportabilityIndices[pou] = POUsImportabilityIndices[pou] > MinAttemptsAmount ? POUsImportabilityIndices[pou] - MinAttemptsAmount : 0;
            }
        }

        public void Add(ResolverPOU pou) {
            if(!POUsImportabilityIndices.ContainsKey(pou)) {
                POUsImportabilityIndices.Add(pou, (uint)pou.POUDependancies.Count);

                HelpTTAndUDTs(pou);
                UpdateMaxImportabilityIndice(pou);
            }
        }

        public void Remove(ResolverPOU pou) {
            if(POUsImportabilityIndices.ContainsKey(pou)) {
                POUsImportabilityIndices.Remove(pou);
            }
        }

        // IEnumerator implementation
        public ResolverPOU Current { 
            get {
                // Linear scan for the lowest score. On a tie, the unit that comes first in
                // dictionary order stays. The call needs at least one remaining item, which
                // MoveNext checks.
                ResolverPOU pou = POUsImportabilityIndices.Keys.First();
                foreach(ResolverPOU onePOU in POUsImportabilityIndices.Keys) {
                    if(POUsImportabilityIndices[pou] > POUsImportabilityIndices[onePOU]) {
                        pou = onePOU;
                    }
                }
                return pou;
            }
        }

        public void Dispose() {
        }

        object IEnumerator.Current {
            get {
                return this.Current;
            }
        }

        /// <summary>
        /// Returns true while any unit remains. The caller must report every Current through
        /// SucessfullyHandled or FailedToHandle for a foreach loop to reach the end.
        /// </summary>
        public bool MoveNext() {
            if(POUsImportabilityIndices.Count == 0) {
                return false;
            } else {
                return true;
            }
        }

        public void Reset() {
            throw new InvalidOperationException("Cannot reset the ResolverPOUList");
        }

        public void SucessfullyHandled(ResolverPOU item) {
            Remove(item);
        }

        public void FailedToHandle(ResolverPOU item) {
            if(POUsImportabilityIndices.ContainsKey(item)) {
                POUsImportabilityIndices[item]++; // Force the current item to be less candidate to import
                foreach(ResolverPOU pou in item.POUDependancies) {
                    if(POUsImportabilityIndices.ContainsKey(pou)) {
                        // Force the dependancies to have more chance to be imported
                        if(POUsImportabilityIndices[pou] > 0) {
                            POUsImportabilityIndices[pou]--;
                        }
                    }
                }
                // The limit uses the highest score recorded while adding, not scores raised by
                // failures. For example, with max 2 and MinAttemptsAmount 4, a unit that starts at
                // 2 and has nothing lowering its score is removed at its fifth failure, when its
                // score of 7 exceeds 6.
                if(POUsImportabilityIndices[item] > (MaxPOUImportabilityIndice + MinAttemptsAmount)) {
                    // Remove the item if we're sure something is wrong with it
                    Remove(item);
                }
            }
        }

        public IEnumerator<ResolverPOU> GetEnumerator() {
            // Returns the same instance, so every enumeration shares and consumes one state.
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this;
        }
    }
}
