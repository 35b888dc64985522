/*
 * Describes one input binding as a key plus an optional modifier key and a context string, and
 * polls Unity's Input class to tell whether that binding was pressed, held or released this frame.
 * Down, Stay and Up return false for an unbound key. They also return false for every context
 * except "Console" while AgeManager's focused control is key-exclusive. Serialized writes a
 * binding as text and FromString reads it back. ToString builds a localized label such as
 * "modifier + key". Clone and ToDefault change the struct in place, so they only affect the
 * variable they are called on.
 */
using System;
using UnityEngine;
using Cyrotor;

namespace Cyrotor.Unity.Input
{
    public struct KeyConfig
    {
        // Members.
        private KeyCode key;
        /// <summary>
        /// KeyCode.None here means "no modifier"; HasModifier, IsComplete and every input query
        /// branch on that value.
        /// </summary>
        private KeyCode modifier;
        /// <summary>
        /// Has no setter; only the constructors, Clone and ToDefault change it.
        /// </summary>
        private bool isEditable;
        /// <summary>
        /// "Anywhere" is the default and acts as a wildcard in Equals; "Console" is the one context
        /// that still reads input while a key-exclusive control has focus.
        /// </summary>
        private string context;

        // Static attributes.
        public static KeyConfig DefaultKeyConfig = new KeyConfig(KeyCode.None, KeyCode.None);

        // Public Properties.
        public KeyCode Key { get { return key; } set { key = value; } }

        public KeyCode Modifier { get { return modifier; } set { modifier = value; } }

        public string Context { get { return context; } set { context = value; } }

        public bool HasModifier { get { return this.modifier != KeyCode.None; } }

        /// <summary>
        /// A binding with only a key is not complete; both key and modifier must be set.
        /// </summary>
        public bool IsComplete { get { return this.modifier != KeyCode.None && this.key != KeyCode.None; } }

        public bool IsEditable { get { return this.isEditable; } }

        /// <summary>
        /// Produces the three space-separated tokens that FromString expects, e.g. key A with
        /// modifier LeftShift in "Anywhere" gives "A LeftShift Anywhere", and an unmodified A gives
        /// "A None Anywhere".
        /// </summary>
        public string Serialized { get { return key.ToString() + " " + modifier.ToString() + " " + context; } }

        // Constructors.
        public KeyConfig(KeyCode key)
        {
            // Each constructor that takes no isEditable argument makes the binding editable, and
            // each one without a context argument uses "Anywhere".
            this.key = key;
            this.modifier = KeyCode.None;
            this.isEditable = true;
            this.context = "Anywhere";
        }

        public KeyConfig(KeyCode key, string context)
        {
            this.key = key;
            this.modifier = KeyCode.None;
            this.isEditable = true;
            this.context = context;
        }

        public KeyConfig(KeyCode key, bool isEditable)
        {
            this.key = key;
            this.modifier = KeyCode.None;
            this.isEditable = isEditable;
            this.context = "Anywhere";
        }

        public KeyConfig(KeyCode key, KeyCode modifier)
        {
            this.key = key;
            this.modifier = modifier;
            this.isEditable = true;
            this.context = "Anywhere";
        }

        public KeyConfig(KeyCode key, bool isEditable, string context)
        {
            this.key = key;
            this.modifier = KeyCode.None;
            this.isEditable = isEditable;
            this.context = context;
        }

        public KeyConfig(KeyCode key, KeyCode modifier, string context)
        {
            this.key = key;
            this.modifier = modifier;
            this.isEditable = true;
            this.context = context;
        }

        public KeyConfig(KeyCode key, KeyCode modifier, bool isEditable)
        {
            this.key = key;
            this.modifier = modifier;
            this.isEditable = isEditable;
            this.context = "Anywhere";
        }

        public KeyConfig(KeyCode key, KeyCode modifier, bool isEditable, string context)
        {
            this.key = key;
            this.modifier = modifier;
            this.isEditable = isEditable;
            this.context = context;
        }

        // Determine the current state of a key.
        public bool Down
        {
            get
            {
                // An unbound key never reports input, and this check runs before Unity's input is
                // polled.
                if (key == KeyCode.None)
                {
                    return false;
                }

                // Without an AgeManager instance, the focus check is skipped and input is read
                // normally.
                if (AgeManager.Instance != null)
                {
                    var focusedControl = AgeManager.Instance.FocusedControl;
                    if (focusedControl != null && focusedControl.IsKeyExclusive && this.context != "Console")
                    {
                        return false;
                    }   
                }

                if (!this.HasModifier)
                {
                    return UnityEngine.Input.GetKeyDown(key);
                }

                // Either press order counts: holding LeftControl and pressing S matches the first
                // clause, and holding S and then pressing LeftControl matches the second.
                return (UnityEngine.Input.GetKeyDown(key) && UnityEngine.Input.GetKey(modifier))
                    || (UnityEngine.Input.GetKey(key) && UnityEngine.Input.GetKeyDown(modifier));
            }
        }

        public bool Stay
        {
            get
            {
                if (key == KeyCode.None)
                {
                    return false;
                }
                
                if (AgeManager.Instance != null)
                {
                    var focusedControl = AgeManager.Instance.FocusedControl;
                    if (focusedControl != null && focusedControl.IsKeyExclusive && this.context != "Console")
                    {
                        return false;
                    }
                }
                
                if (!this.HasModifier)
                {
                    return UnityEngine.Input.GetKey(key);
                }

                // Held state has no order, so both keys just need to be down this frame.
                return UnityEngine.Input.GetKey(key) && UnityEngine.Input.GetKey(modifier);
            }
        }

        public bool Up
        {
            get
            {
                if (key == KeyCode.None)
                {
                    return false;
                }
                
                if (AgeManager.Instance != null)
                {
                    var focusedControl = AgeManager.Instance.FocusedControl;
                    if (focusedControl != null && focusedControl.IsKeyExclusive && this.context != "Console")
                    {
                        return false;
                    }
                }
                
                if (!this.HasModifier)
                {
                    return UnityEngine.Input.GetKeyUp(key);
                }

                // Mirrors Down: releasing the key while the modifier is held, or releasing the
                // modifier while the key is held.
                return (UnityEngine.Input.GetKeyUp(key) && UnityEngine.Input.GetKey(modifier))
                    || (UnityEngine.Input.GetKey(key) && UnityEngine.Input.GetKeyUp(modifier));
            }
        }

        // Public methods.
        public void Clone(KeyConfig keyConfig)
        {
            // Copies all four fields, including isEditable and context, which have no public
            // setters.
            this.key = keyConfig.Key;
            this.modifier = keyConfig.Modifier;
            this.isEditable = keyConfig.isEditable;
            this.context = keyConfig.context;
        }        

        public void ToDefault()
        {
            // Context is left untouched; only key, modifier and editability are reset.
            this.key = KeyCode.None;
            this.modifier = KeyCode.None;
            this.isEditable = true;
        }

        public void FromString(string keyConfig)
        {
            // Resetting first means an input that fails to parse leaves key and modifier at
            // KeyCode.None.
            this.ToDefault();

            string[] keyConfigSplit = keyConfig.Split(' ');
            // At least two tokens are needed, and names are matched case-insensitively. Parse
            // errors are swallowed. If the first token parses and the second does not, key keeps
            // its parsed value and modifier stays None.
            if (keyConfigSplit.Length > 1)
            {
                try
                {
                    this.key = (KeyCode)Enum.Parse(typeof (KeyCode), keyConfigSplit[0], true);
                    this.modifier = (KeyCode)Enum.Parse(typeof(KeyCode), keyConfigSplit[1], true);
                }
                catch
                {
                }
            }
            // A third token becomes the context, e.g. "A LeftShift Console" gives context
            // "Console". Any further tokens are ignored.
            if (keyConfigSplit.Length > 2)
            {
                this.context = keyConfigSplit[2];
            }
            else
            {
                this.context = "Anywhere";
            }
        }

        public bool PossessKeyCode(KeyCode keycode)
        {
            // Without a modifier only the key is compared, so passing KeyCode.None returns true
            // only when the key itself is unbound.
            if (!this.HasModifier)
            {
                return this.key == keycode;
            }

            return this.key == keycode || this.modifier == keycode;
        }

        public override bool Equals(object obj)
        {
            KeyConfig other = (KeyConfig)obj;
            // Contexts match when equal or when either side is "Anywhere". So (A, None, "Console")
            // equals (A, None, "Anywhere") but not (A, None, "Map").
            return this.key == other.Key && this.modifier == other.Modifier && (this.context == other.context || other.context == "Anywhere" || this.context == "Anywhere");
        }

        public override string ToString()
        {
            if (IsComplete)
            {
                // A complete binding reads as "modifier + key", a modifier-only binding shows just
                // the modifier, and otherwise the key name is shown, "None" included.
                return this.LocalizeKeyCode(this.modifier.ToString()) + " + " + this.LocalizeKeyCode(this.key.ToString());
            }
            else if (HasModifier)
            {
                return this.LocalizeKeyCode(this.modifier.ToString());
            }

            return this.LocalizeKeyCode(this.key.ToString());
        }

        public override int GetHashCode()
        {
            // Mixes key, modifier and context by multiplying the running value by 7 before adding
            // each part.
            int hashCode = this.key.GetHashCode();
            hashCode = hashCode * 7 + this.modifier.GetHashCode();
            hashCode = hashCode * 7 + this.context.GetHashCode();
            return hashCode;
        }
        
        // Local methods.
        private string LocalizeKeyCode(string keyCode)
        {
            // Looks up "%KeyCode" plus the enum name, e.g. "%KeyCodeSpace". If the localizer
            // returns that same root string, the raw enum name is used instead.
            if (string.IsNullOrEmpty(keyCode))
            {
                return string.Empty;
            }

            string localizedRoot = "%KeyCode" + keyCode;
            string localized = AgeLocalizer.Instance.LocalizeString(localizedRoot);
            if (localized != localizedRoot)
            {
                return localized;
            }

            return keyCode;
        }
    }
}
