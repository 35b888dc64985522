/*
 * Copies tags and property values from one simulation object onto another, so the target's
 * computed values match the source without copying its modifiers. CopyFlat works on an existing
 * target and DuplicateFlat on a fresh object. Both hold SimulationObject.SyncObject and make sure
 * every source property exists in the target's name-sorted property list. They then repeatedly set
 * base values so each computed value lands on the source value, and finally compare values and log
 * mismatches. Proportional properties take the source's Ratio instead of a base value.
 */
namespace Cyrotor.Unity.Simulation.Advanced
{
    public static class SimulationObjectExtension
    {
        /// <summary>
        /// Tolerance for treating two floats as equal. Near a magnitude of 1 a float step is about
        /// 1.2e-7, so for ordinary values this amounts to requiring exact equality.
        /// </summary>
        private const float Epsilon = 1E-10F;

        /// <summary>
        /// Adds each model tag the target lacks, so tags already on the target stay and none are
        /// duplicated. The target and its Tags collection must not be null.
        /// </summary>
        public static void CopyTags(this SimulationObject simulationObject, SimulationObject simulationObjectModel)
        {
            if (simulationObjectModel == null)
            {
                throw new System.ArgumentNullException("simulationObjectModel");
            }

            Diagnostics.Assert(simulationObject != null);
            if (simulationObjectModel.Tags != null)
            {
                for (int index = 0; index < simulationObjectModel.Tags.Length; index++)
                {
                    StaticString tag = simulationObjectModel.Tags[index];
                    if (!simulationObject.Tags.Contains(tag))
                    {
                        simulationObject.Tags.AddTag(tag);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps properties the target already has and only adds those it lacks; target properties
        /// absent from the model are not touched.
        /// </summary>
        public static void CopyFlat(this SimulationObject simulationObject, SimulationObject simulationObjectModel)
        {
            if (simulationObjectModel == null)
            {
                throw new System.ArgumentNullException("simulationObjectModel");
            }

            // The lock covers both the copy and the final check, so no other code taking the same
            // lock can change values in between.
            lock (SimulationObject.SyncObject)
            {
                Diagnostics.Assert(simulationObject != null);
                CopyTags(simulationObject, simulationObjectModel);
                if (simulationObjectModel.Properties != null)
                {
                    // Both objects are refreshed first so the Value and ComputedValue read below
                    // are current.
                    simulationObjectModel.Unsafe_Refresh();
                    simulationObject.Unsafe_Refresh();
                    // The count is taken once; properties added to the target do not change the
                    // model's count.
                    int propertyCount = simulationObjectModel.Properties.Count;
                    for (int index = 0; index < propertyCount; index++)
                    {
                        SimulationProperty modelProperty = simulationObjectModel.Properties.Data[index];
                        Diagnostics.Assert(modelProperty != null);
                        // Properties stay sorted by descriptor name: a negative BinarySearch
                        // result is the complement of the insertion point, so -3 becomes index 2
                        // and the new property goes there.
                        int propertyIndex = simulationObject.Properties.BinarySearch(modelProperty.InternalPropertyDescriptor.Name);
                        if (propertyIndex < 0)
                        {
                            propertyIndex = ~propertyIndex;
                            simulationObject.Unsafe_AddProperty(propertyIndex, SimulationHelpers.CreateSimulationProperty(modelProperty.InternalPropertyDescriptor, simulationObject));
                        }
                    }

                    bool changed;
                    int pass = 0;
                    // Writing one property's base value can change the computed values of others,
                    // so passes repeat while any base value was written. The passes are capped at
                    // the property count so the loop always ends; with no properties the body runs
                    // once.
                    do
                    {
                        changed = false;
                        for (int index = 0; index < propertyCount; index++)
                        {
                            SimulationProperty modelProperty = simulationObjectModel.Properties.Data[index];
                            Diagnostics.Assert(modelProperty != null);
                            // Looked up again by name because indexes shift whenever a property is
                            // inserted.
                            int propertyIndex = simulationObject.Properties.BinarySearch(modelProperty.InternalPropertyDescriptor.Name);
                            if (propertyIndex < 0)
                            {
                                propertyIndex = ~propertyIndex;
                                simulationObject.Unsafe_AddProperty(propertyIndex, SimulationHelpers.CreateSimulationProperty(modelProperty.InternalPropertyDescriptor, simulationObject));
                            }

                            if (modelProperty.InternalPropertyDescriptor is SimulationPropertyDescriptor_Proportional)
                            {
                                // For proportional descriptors the ratio is copied as is and no
                                // base value is solved.
                                SimulationProperty_Proportional targetProportional = simulationObject.Properties.Data[propertyIndex] as SimulationProperty_Proportional;
                                SimulationProperty_Proportional modelProportional = modelProperty as SimulationProperty_Proportional;
                                targetProportional.Ratio = modelProportional.Ratio;
                            }
                            else
                            {
                                float modelValue = modelProperty.Value;
                                float currentValue = simulationObject.Properties.Data[propertyIndex].ComputedValue;
                                if (System.Math.Abs(modelValue - currentValue) < Epsilon)
                                {
                                    continue;
                                }

                                // With the base at 0, the refreshed computed value is what
                                // everything except the base contributes, and the base becomes the
                                // remaining gap. For example, a model value of 10 and a zero-base
                                // computed value of 4 give a base of 6.
                                simulationObject.Unsafe_SetPropertyBaseValue(modelProperty.InternalPropertyName, 0f);
                                simulationObject.Unsafe_Refresh();
                                currentValue = simulationObject.Properties.Data[propertyIndex].ComputedValue;
                                float baseValue = modelValue - currentValue;
                                // A gap within Epsilon leaves the base at the 0 just written and
                                // does not force another pass.
                                if (System.Math.Abs(baseValue) > Epsilon)
                                {
                                    simulationObject.Unsafe_SetPropertyBaseValue(modelProperty.InternalPropertyName, baseValue);
                                    changed = true;
                                }
                            }
                        }

                        simulationObject.Unsafe_Refresh();
                        pass++;
                    }
                    while (changed && pass < propertyCount);
                }

                // Mismatches are logged as errors only for properties with Composition None; other
                // compositions are not reported here.
                if (simulationObjectModel.Properties != null)
                {
                    for (int index = 0; index < simulationObjectModel.Properties.Count; index++)
                    {
                        SimulationProperty modelProperty = simulationObjectModel.Properties.Data[index];
                        Diagnostics.Assert(modelProperty != null);
                        StaticString propertyName = modelProperty.InternalPropertyName;
                        float originValue = simulationObjectModel.Unsafe_GetPropertyValue(propertyName);
                        float copiedValue = simulationObject.Unsafe_GetPropertyValue(propertyName);
                        if (System.Math.Abs(originValue - copiedValue) > Epsilon && modelProperty.InternalPropertyDescriptor.Composition == SimulationPropertyComposition.None)
                        {
                            Diagnostics.LogError("Simulation object {0} flat copy failed for property {1}: copied value={2} origin value={3}.", new object[] { simulationObjectModel.Name, propertyName, copiedValue, originValue });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new object named objectName with the source's tags and flat property values. It
        /// returns the object even when some values did not match; mismatches are logged as errors
        /// for Composition None and as warnings otherwise.
        /// </summary>
        public static SimulationObject DuplicateFlat(this SimulationObject simulationObject, StaticString objectName)
        {
            lock (SimulationObject.SyncObject)
            {
                Diagnostics.Assert(simulationObject != null);
                // Only the source needs refreshing here; the duplicate is new and is refreshed
                // during the passes.
                simulationObject.Unsafe_Refresh();
                SimulationObject duplicate = new SimulationObject(objectName);
                CopyTags(duplicate, simulationObject);
                if (simulationObject.Properties != null)
                {
                    int propertyCount = simulationObject.Properties.Count;
                    for (int index = 0; index < propertyCount; index++)
                    {
                        SimulationProperty sourceProperty = simulationObject.Properties.Data[index];
                        Diagnostics.Assert(sourceProperty != null);
                        int propertyIndex = duplicate.Properties.BinarySearch(sourceProperty.InternalPropertyDescriptor.Name);
                        if (propertyIndex < 0)
                        {
                            propertyIndex = ~propertyIndex;
                            duplicate.Unsafe_AddProperty(propertyIndex, SimulationHelpers.CreateSimulationProperty(sourceProperty.InternalPropertyDescriptor, duplicate));
                        }
                    }

                    bool changed;
                    int pass = 0;
                    do
                    {
                        changed = false;
                        for (int index = 0; index < propertyCount; index++)
                        {
                            SimulationProperty sourceProperty = simulationObject.Properties.Data[index];
                            Diagnostics.Assert(sourceProperty != null);
                            int propertyIndex = duplicate.Properties.BinarySearch(sourceProperty.InternalPropertyDescriptor.Name);
                            if (propertyIndex < 0)
                            {
                                propertyIndex = ~propertyIndex;
                                duplicate.Unsafe_AddProperty(propertyIndex, SimulationHelpers.CreateSimulationProperty(sourceProperty.InternalPropertyDescriptor, duplicate));
                            }

                            if (sourceProperty.InternalPropertyDescriptor is SimulationPropertyDescriptor_Proportional)
                            {
                                SimulationProperty_Proportional targetProportional = duplicate.Properties.Data[propertyIndex] as SimulationProperty_Proportional;
                                SimulationProperty_Proportional sourceProportional = sourceProperty as SimulationProperty_Proportional;
                                targetProportional.Ratio = sourceProportional.Ratio;
                            }
                            else
                            {
                                float sourceValue = sourceProperty.Value;
                                float currentValue = duplicate.Properties.Data[propertyIndex].ComputedValue;
                                // Same solving as CopyFlat: skip when already equal, otherwise
                                // zero the base, refresh, and set the base to the remaining gap.
                                if (System.Math.Abs(sourceValue - currentValue) < Epsilon)
                                {
                                    continue;
                                }

                                duplicate.Unsafe_SetPropertyBaseValue(sourceProperty.InternalPropertyName, 0f);
                                duplicate.Unsafe_Refresh();
                                currentValue = duplicate.Properties.Data[propertyIndex].ComputedValue;
                                float baseValue = sourceValue - currentValue;
                                if (System.Math.Abs(baseValue) > Epsilon)
                                {
                                    duplicate.Unsafe_SetPropertyBaseValue(sourceProperty.InternalPropertyName, baseValue);
                                    changed = true;
                                }
                            }
                        }

                        duplicate.Unsafe_Refresh();
                        pass++;
                    }
                    while (changed && pass < propertyCount);
                }

                if (simulationObject.Properties != null)
                {
                    duplicate.Unsafe_Refresh();
                    for (int index = 0; index < simulationObject.Properties.Count; index++)
                    {
                        SimulationProperty sourceProperty = simulationObject.Properties.Data[index];
                        Diagnostics.Assert(sourceProperty != null);
                        StaticString propertyName = sourceProperty.InternalPropertyName;
                        float originValue = simulationObject.Unsafe_GetPropertyValue(propertyName);
                        float copiedValue = duplicate.Unsafe_GetPropertyValue(propertyName);
                        // Here any mismatch is reported, with the log level chosen by the
                        // descriptor's composition.
                        if (System.Math.Abs(originValue - copiedValue) > Epsilon)
                        {
                            if (sourceProperty.InternalPropertyDescriptor.Composition == SimulationPropertyComposition.None)
                            {
                                Diagnostics.LogError("Simulation object flat duplication failed for property {0}: copied value={1} origin value={2}.", new object[] { propertyName, copiedValue, originValue });
                            }
                            else
                            {
                                Diagnostics.LogWarning("Simulation object flat duplication failed for property {0} because composition {1} is not supported by this function.", new object[] { propertyName, sourceProperty.InternalPropertyDescriptor.Composition });
                            }
                        }
                    }
                }

                return duplicate;
            }
        }
    }
}
