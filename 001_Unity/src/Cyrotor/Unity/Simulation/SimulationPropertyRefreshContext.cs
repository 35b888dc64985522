/*
 * Computes one simulation property's value in four steps: start from the base value, combine the
 * values of child objects, apply modifiers in priority order, then optionally round. Contexts live
 * in static per-request stacks that share one lock. GetContext either opens a new request slot or
 * returns the top context of an existing one, pushing a fresh context when the top is busy so that
 * a nested child refresh gets its own working values. Process calls Reset, which runs
 * CompositionProcess, then applies the modifiers and finally releases this context from its
 * request stack.
 */
using System;
using System.Collections.Generic;

using Cyrotor.Path;
using UnityEngine;

namespace Cyrotor.Unity.Simulation {
    public class SimulationPropertyRefreshContext {
        /// <summary>
        /// Index of the stack slot this context belongs to; child refreshes pass it on, so nested
        /// computes share one stack.
        /// </summary>
        internal int InternalRequestId;
        internal float InternalCurrentValue;
        /// <summary>
        /// Copy of the running value taken when each new priority group starts, so every modifier
        /// in one group reads the same base.
        /// </summary>
        internal float InternalPercentBaseValue;
        /// <summary>
        /// True while Process runs; GetContext stacks a new context rather than handing out one
        /// that is busy.
        /// </summary>
        bool isComputing;

        #region Property context request
        /// <summary>
        /// Holds one stack per request id; it starts with 8 slots and doubles when firstEmpty
        /// reaches the end.
        /// </summary>
        private static Stack<SimulationPropertyRefreshContext>[] propertyContextStackByRequest = new Stack<SimulationPropertyRefreshContext>[8];
        private static readonly object propertyContextLock = new object();
        /// <summary>
        /// Lowest slot where a new request may start; Process lowers it again when it empties a
        /// request's stack.
        /// </summary>
        private static int firstEmpty = 0;
        public SimulationPropertyRefreshContext(int requestId) {
            this.InternalRequestId = requestId;
        }
        /// <summary>
        /// Passing -1 opens a new request at firstEmpty and moves firstEmpty past slots whose
        /// stacks still hold a context; any other id reuses that request's stack.
        /// </summary>
        public static SimulationPropertyRefreshContext GetContext(int requestId = -1) {
            lock (propertyContextLock) {
                if (requestId == -1) {
                    if (firstEmpty >= propertyContextStackByRequest.Length) {
                        // Taking the max with 1 lets a zero-length array still grow.
                        int newsize = System.Math.Max(propertyContextStackByRequest.Length * 2, 1);
                        Array.Resize<Stack<SimulationPropertyRefreshContext>>(ref propertyContextStackByRequest, newsize);
                    }
                    requestId = firstEmpty++;
                    while (firstEmpty < propertyContextStackByRequest.Length && propertyContextStackByRequest[firstEmpty] != null && propertyContextStackByRequest[firstEmpty].Count > 0 && propertyContextStackByRequest[firstEmpty].Peek().InternalRequestId >= 0) {
                        firstEmpty++;
                    }
                    if (propertyContextStackByRequest[requestId] == null) {
                        propertyContextStackByRequest[requestId] = new Stack<SimulationPropertyRefreshContext>();
                    }
                }
                Stack<SimulationPropertyRefreshContext> stack = propertyContextStackByRequest[requestId];
                // A busy top means this call comes from inside another compute, so a nested
                // context is pushed; an idle top is reused as is.
                if (stack.Count == 0 || stack.Peek().isComputing) {
                    stack.Push(new SimulationPropertyRefreshContext(requestId));
                }
                // More than 20 nested contexts on one request is treated as cyclic or runaway
                // nesting and throws.
                if (stack.Count > 20) {
                    throw new StackOverflowException("The simulation has a compute which use more than 20 properties. Cyclic computing or really complex one?");
                }

                return stack.Peek();
            }
        }
        #endregion

        public void Process(SimulationProperty property, SimulationObject context, bool isBase = false, Action<SimulationModifierProvider, float> forEachModifierProvider = null) {
            this.isComputing = true;
            this.Reset(property, context);

            if (!property.InternalPropertyDescriptor.IsSealed) {
                // Modifiers are taken to be sorted by ascending priority; one below the current
                // priority is skipped, and after a Force the rest of its own priority group is
                // skipped too.
                float currentPriority = float.MinValue;
                float value = 0f;
                bool forced = false;
                for (int i = 0, count = property.InternalModifierProviders.Count; i < count; i++) {
                    SimulationModifierProvider modifierProvider = property.InternalModifierProviders.Data[i];
                    SimulationModifierDescriptor modifierDescriptor = modifierProvider.InternalModifierDescriptor;
                    if (modifierDescriptor.Priority < currentPriority)
                        continue;

                    // Example: with priorities 0, 1 (Force), 1 and 2, the second priority-1
                    // modifier is skipped and the priority-2 one runs, because changing group
                    // clears forced.
                    if (forced && modifierDescriptor.Priority == currentPriority)
                        continue;

                    // This filter runs after the priority checks, so a non-base modifier it skips
                    // never opens a new group or resets the percent base.
                    if (isBase && !modifierDescriptor.IsBase)
                        continue;

                    if (currentPriority != modifierDescriptor.Priority) {
                        currentPriority = modifierDescriptor.Priority;
                        forced = false;
                        this.InternalPercentBaseValue = this.InternalCurrentValue;
                    }

                    // The returned value only goes to the callback; this loop does not write it
                    // into InternalCurrentValue itself.
                    value = modifierDescriptor.Process(this, modifierProvider, context);

                    if (forEachModifierProvider != null) {
                        forEachModifierProvider(modifierProvider, value);
                    }

                    if (modifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Force) {
                        // After a Force, the remaining modifiers of the same group are skipped.
                        forced = true;
                    }
                }

                // Rounding function
                ComputeRoundingFunction(property);
            }

            isComputing = false;

            lock (propertyContextLock) {
                // If another context sits above this one, that top entry is popped; if one context
                // is then left, it is popped too and its slot may become the new firstEmpty.
                if (propertyContextStackByRequest[this.InternalRequestId].Count > 0 && propertyContextStackByRequest[this.InternalRequestId].Peek() != this) {
                    propertyContextStackByRequest[this.InternalRequestId].Pop();
                }
                if (propertyContextStackByRequest[this.InternalRequestId].Count == 1) {
                    if (this.InternalRequestId < firstEmpty) {
                        firstEmpty = this.InternalRequestId;
                    }
                    propertyContextStackByRequest[this.InternalRequestId].Pop();
                }
            }
        }

        public void CompositionProcess(SimulationProperty property, SimulationObject context, Action<SimulationObject, float> forEachComposition = null) {
            // Init InternalCurrentValue with the composition
            var composition = property.InternalPropertyDescriptor.InternalComposition;
            // With no composition, or on a ParentOnly object, the base value is kept as it is.
            if (composition != SimulationPropertyComposition.None && context.ModifierForward != ModifierForwardType.ParentOnly) {
                // Under Minimum and Maximum the first child replaces the base; under Sum the
                // children add onto it. Example: base 5 and children 2 and 3 give 10 under Sum and
                // 3 under Maximum.
                bool isFirst = composition != SimulationPropertyComposition.Sum;
                int index = 0;
                SimulationProperty childProperty;
                for (int i = 0, count = context.Children.Count; i < count; i++) {
                    SimulationObject childContext = context.Children[i];
                    Diagnostics.Assert(childContext != null);

                    // Children marked ChildrenOnly, and children that lack this property, take no
                    // part.
                    if (childContext.ModifierForward == ModifierForwardType.ChildrenOnly)
                        continue;

                    index = childContext.Unsafe_GetPropertyIndex(property.Name);
                    if (index < 0)
                        continue;

                    // Each child is refreshed under the same request id before its value is read,
                    // so its compute pushes a nested context onto this request's stack.
                    childContext.Unsafe_PropertyRefresh(index, this.InternalRequestId);

                    childProperty = childContext.Properties.Data[index];
                    if (isFirst) {
                        isFirst = false;
                        InternalCurrentValue = childProperty.Value;
                    }
                    else {
                        if (composition == SimulationPropertyComposition.Minimum) {
                            InternalCurrentValue = System.Math.Min(InternalCurrentValue, childProperty.Value);
                        }
                        else if (composition == SimulationPropertyComposition.Maximum) {
                            InternalCurrentValue = System.Math.Max(InternalCurrentValue, childProperty.Value);
                        }
                        else {
                            InternalCurrentValue += childProperty.Value;
                        }
                    }

                    if (forEachComposition != null) {
                        forEachComposition(childContext, childProperty.Value);
                    }
                }
            }
        }

        private void ComputeRoundingFunction(SimulationProperty property) {
            // Any rounding setting other than these three leaves the value unrounded.
            switch (property.InternalPropertyDescriptor.RoundingFunction) {
                case SimulationPropertyRoundingFunction.Ceil:
                    this.InternalCurrentValue = Mathf.Ceil(this.InternalCurrentValue);
                    break;
                case SimulationPropertyRoundingFunction.Floor:
                    this.InternalCurrentValue = Mathf.Floor(this.InternalCurrentValue);
                    break;
                // Mathf.Round rounds halves to the even neighbour, so 2.5 becomes 2.
                case SimulationPropertyRoundingFunction.Round:
                    this.InternalCurrentValue = Mathf.Round(this.InternalCurrentValue);
                    break;
            }
        }

        private void Reset(SimulationProperty property, SimulationObject context) {
            this.InternalCurrentValue = 0f;
            this.InternalCurrentValue = property.BaseValue;

            this.CompositionProcess(property, context);

            this.InternalPercentBaseValue = this.InternalCurrentValue;
        }
    }
}
