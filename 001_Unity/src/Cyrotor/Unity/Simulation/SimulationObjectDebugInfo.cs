/*
 * Keeps per-property debug display switches for a simulation object, plus four object-level
 * toggles. The two per-property switches, modifiers and content, are bitsets with property i at
 * bit i % 8 of byte i / 8. AddProperty and RemovePropertyAt shift the bits so each flag stays with
 * its property when indexes move.
 */
namespace Cyrotor.Unity.Simulation
{
    public class SimulationObjectDebugInfo
    {
        private SimulationObject simulationObject;

        private byte[] displayPropertyModifiers;

        private byte[] displayPropertyContent;

        public SimulationObjectDebugInfo(SimulationObject simulationObject)
        {
            this.simulationObject = simulationObject;
            // Sizes for one bit per property with at least one spare bit: 7 properties need 1
            // byte, while 8 or 15 need 2.
            int byteCount = simulationObject.Properties.Count / 8 + 1;
            this.displayPropertyModifiers = new byte[byteCount];
            this.displayPropertyContent = new byte[byteCount];
        }

        public bool DisplayDependencies { get; set; }

        public bool DisplayContent { get; set; }

        public bool DisplayChildren { get; set; }

        public bool DisplayProperties { get; set; }

        public bool DisplayPropertyModifier(int propertyIndex)
        {
            return this.GetBit(propertyIndex, this.displayPropertyModifiers);
        }

        public bool DisplayPropertyContent(int propertyIndex)
        {
            return this.GetBit(propertyIndex, this.displayPropertyContent);
        }

        public void SetPropertyModifier(int propertyIndex, bool value)
        {
            this.SetBit(propertyIndex, value, this.displayPropertyModifiers);
        }

        public void SetPropertyContent(int propertyIndex, bool value)
        {
            this.SetBit(propertyIndex, value, this.displayPropertyContent);
        }

        internal void AddProperty(int propertyIndex)
        {
            // Grows both arrays by one byte once the property count reaches the bit capacity; for
            // example, Count 8 with 1 byte gives 2 bytes.
            if (this.simulationObject.Properties.Count >= this.displayPropertyModifiers.Length * 8)
            {
                System.Array.Resize<byte>(ref this.displayPropertyModifiers, this.displayPropertyModifiers.Length + 1);
                System.Array.Resize<byte>(ref this.displayPropertyContent, this.displayPropertyContent.Length + 1);
            }

            // When propertyIndex equals Count nothing is shifted. Otherwise flags from
            // propertyIndex upward move up one bit, and the bit at propertyIndex starts cleared.
            if (propertyIndex != this.simulationObject.Properties.Count)
            {
                this.Algo(propertyIndex, ref this.displayPropertyModifiers);
                this.Algo(propertyIndex, ref this.displayPropertyContent);
            }
        }

        /// <summary>
        /// Moves every flag above propertyIndex down one bit in ascending order, reading bit index
        /// + 1 before it is overwritten, and clears the last bit. The arrays are never shrunk.
        /// </summary>
        internal void RemovePropertyAt(int propertyIndex)
        {
            for (int index = propertyIndex; index < this.displayPropertyContent.Length * 8; index++)
            {
                if (index + 1 < this.displayPropertyContent.Length * 8)
                {
                    this.SetBit(index, this.GetBit(index + 1, this.displayPropertyContent), this.displayPropertyContent);
                    this.SetBit(index, this.GetBit(index + 1, this.displayPropertyModifiers), this.displayPropertyModifiers);
                }
                else
                {
                    this.SetBit(index, false, this.displayPropertyContent);
                    this.SetBit(index, false, this.displayPropertyModifiers);
                }
            }
        }

        /// <summary>
        /// In the first byte, bits from bitIndex upward are shifted left, clearing bitIndex. Each
        /// later byte shifts whole and takes the previous byte's former bit 7 as its new bit 0. For
        /// example, propertyIndex 11 is byte 1 with mask 0xF8.
        /// </summary>
        private void Algo(int propertyIndex, ref byte[] array)
        {
            byte highBit = 128;
            int byteIndex = propertyIndex / 8;
            int bitIndex = propertyIndex % 8;
            // Bit 7 of the first byte is saved before shifting, since the shift drops it; it
            // becomes bit 0 of the next byte.
            int carry = array[byteIndex] & highBit;
            byte shiftedBits = (byte)(255 << bitIndex);
            shiftedBits = (byte)(array[byteIndex] & shiftedBits);
            shiftedBits <<= 1;
            // Bits below bitIndex are kept by the inverse mask. For example, 0xA6 with bitIndex 2
            // keeps 0x02 and shifts 0xA4 to 0x48, because the byte cast drops bit 7. That gives
            // 0x4A with bit 2 clear and a carry into the next byte.
            array[byteIndex] = (byte)((array[byteIndex] & ~(255 << bitIndex)) | shiftedBits);
            byteIndex++;
            for (; byteIndex < array.Length; byteIndex++)
            {
                int nextCarry = array[byteIndex] & highBit;
                array[byteIndex] = (byte)(array[byteIndex] << 1);
                if (carry > 0)
                {
                    array[byteIndex]++;
                }

                carry = nextCarry;
            }
        }

        private bool GetBit(int propertyIndex, byte[] array)
        {
            int byteIndex = propertyIndex / 8;
            int bitIndex = propertyIndex % 8;
            byte bits = array[byteIndex];
            // Shift binds tighter than &, so this tests bits & (1 << bitIndex). An index beyond
            // the array's bits throws IndexOutOfRangeException.
            return (bits & 1 << bitIndex) > 0;
        }

        private void SetBit(int propertyIndex, bool value, byte[] array)
        {
            int byteIndex = propertyIndex / 8;
            int bitIndex = propertyIndex % 8;
            byte bits = array[byteIndex];
            if (value)
            {
                array[byteIndex] = (byte)(bits | 1 << bitIndex);
            }
            else
            {
                array[byteIndex] = (byte)(bits & ~(1 << bitIndex));
            }
        }
    }
}
