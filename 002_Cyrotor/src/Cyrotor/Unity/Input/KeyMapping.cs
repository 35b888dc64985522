/*
 * Holds two parallel arrays of bindings, primary and secondary, with one slot per KeyAction value
 * in enum order. ToString lists every action with its bindings wrapped in markup tags. Clone
 * copies another mapping into this one slot by slot.
 */
using System;

namespace Cyrotor.Unity.Input
{
    public struct KeyMapping
    {
        // Public properties/Members.
        public KeyConfig[] PrimaryKeyCodes;
        /// <summary>
        /// A secondary slot equal to KeyConfig.DefaultKeyConfig is treated as unbound by ToString.
        /// </summary>
        public KeyConfig[] SecondaryKeyCodes;

        // Public methods.
        public override string ToString()
        {
            // Slot i belongs to the i-th KeyAction value, so both arrays need at least as many
            // slots as the enum has values.
            KeyAction[] values = (Enum.GetValues(typeof(KeyAction)) as KeyAction[]);
            string[] strArray = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                string str = values[i].ToString().Replace("ControlBindings", string.Empty);

                // The default has context "Anywhere", so any slot whose key and modifier are both
                // None matches here, whatever its own context.
                if (!this.SecondaryKeyCodes[i].Equals(KeyConfig.DefaultKeyConfig))
                {
                    strArray[i] = str + " : #33CC33#" + this.PrimaryKeyCodes[i].ToString() + "#REVERT#, #3399FF#" + this.SecondaryKeyCodes[i].ToString() + "#REVERT#";
                }
                else
                {
                    strArray[i] = str + " : #33CC33#" + this.PrimaryKeyCodes[i].ToString() + "#REVERT#";
                }
            }
            return string.Join("\n", strArray);
        }

        public void Clone(KeyMapping keyMapping)
        {
            // New arrays are sized from the source's primary array, and so are the secondary
            // arrays. Existing arrays are reused at their current length, which then bounds the
            // copy loop.
            if (this.PrimaryKeyCodes == null || this.SecondaryKeyCodes == null)
            {
                this.PrimaryKeyCodes = new KeyConfig[keyMapping.PrimaryKeyCodes.Length];
                this.SecondaryKeyCodes = new KeyConfig[keyMapping.PrimaryKeyCodes.Length];
            }

            for (int i = 0; i < this.PrimaryKeyCodes.Length; ++i)
            {
                // Array elements are variables, so the struct's in-place Clone updates the stored
                // slot rather than a copy.
                this.PrimaryKeyCodes[i].Clone(keyMapping.PrimaryKeyCodes[i]);
                this.SecondaryKeyCodes[i].Clone(keyMapping.SecondaryKeyCodes[i]);
            }
        }
    }
}
