/*
 * Creates Command objects for PMD and DSP opcodes, each stamped with the DSP chip id given to the
 * constructor. Every overload first constructs the Command with a block size. Overloads that take
 * values then flatten the mixed-type arguments into a ushort array through MakeParameterArray and
 * pass it to SetCommandParameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FenteRia;

namespace Scanner.Hardware.Communication
{
    /// <summary> Build synchronous command query and response packets.
    ///           See {DataSourceOpCode in RasterControllerInterface.cs}
    /// </summary>
    /// <remarks> Implementation based on PMD Ethernet Communication Byte layout.</remarks>
    public class CommandBuilder
    {
        /// <summary>
        /// Set once in the constructor and copied into every Command this builder makes.
        /// </summary>
        private int m_DspChipID;

        public CommandBuilder(int dspChipID)
        {
            m_DspChipID = dspChipID;
        }

        public Command MakeCommand(IAmAPMDOpCode opCode, EndPoint ep)
        {
            // Block size comes from the opcode itself, and no parameters are set on this path.
            return new Command(opCode, ep, opCode.BlockSize, m_DspChipID);
        }

        public Command MakeCommand(IAmAPMDOpCode opCode, EndPoint ep, params object[] values)
        {
            // Delegates to the parameterless overload so the opcode's own block size is used.
            Command command = MakeCommand(opCode, ep);

            ushort[] parameters = MakeParameterArray(values);

            command.SetCommandParameters(parameters);

            return command;
        }

        public Command MakeCommand(IAmADspOpCode opCode, EndPoint ep, params object[] values)
        {
            Command command = new Command(opCode, ep, opCode.BlockSize, m_DspChipID);

            ushort[] parameters =  MakeParameterArray(values);

            command.SetCommandParameters(parameters);

            return command;
        }

        public Command MakeCommand(IAmADspOpCode opCode, EndPoint ep, DataBlockSize blockSize, params object[] values)
        {
            // The caller's blockSize replaces the opcode's BlockSize.
            Command command = new Command(opCode, ep, blockSize, m_DspChipID);

            ushort[] parameters = MakeParameterArray(values);

            command.SetCommandParameters(parameters);

            return command;
        }

        /// <summary>
        /// Makes an array of command parameters.
        /// </summary>
        /// <param name="values">User parameters to be converted into an array.</param>
        /// <returns>An array of user-specified parameters.</returns>
        /// <remarks>
        /// Unsigned 32-bit parameters are changed to big-endian order here.</remarks>
        private ushort[] MakeParameterArray(object[] values)
        {
            List<ushort> parameters = new List<ushort>();

            // An explicit null for the params array yields an empty parameter array rather than an
            // exception.
            if (values == null)
                return parameters.ToArray();

            foreach (object val in values)
            {
                // GetType is called on each element, so every element must be non-null.
                Type valtype = val.GetType();

                if (valtype == typeof(ushort[]))
                {
                    // Arrays are appended word for word, in their existing order.
                    parameters.AddRange((ushort[])val);
                    continue;
                }

                if (valtype.IsEnum)
                {
                    // The boxed enum is unboxed as Int32, so an int-backed enum is expected, and
                    // only its low 16 bits are kept.
                    parameters.Add((ushort)(Int32)val);
                    continue;
                }

                TypeCode typecode = Type.GetTypeCode(valtype);

                switch (typecode)
                {
                    case TypeCode.Int16:
                        // Bits are reinterpreted, not range-checked: -1 becomes 0xFFFF.
                        parameters.Add((ushort)((Int16)val));
                        break;

                    case TypeCode.UInt16:
                        parameters.Add((ushort)val);
                        break;

                    case TypeCode.UInt32:
                        // Splits the value into two words, high word first: 0x12345678 gives
                        // 0x1234 then 0x5678.
                        parameters.Add((ushort)((UInt32)val >> 16));
                        parameters.Add((ushort)((UInt32)val));
                        break;

                    case TypeCode.Int32:
                        // Produces the same two words as the UInt32 case: -2 (0xFFFFFFFE) gives
                        // 0xFFFF then 0xFFFE.
                        parameters.Add((ushort)((Int32)val >> 16));
                        parameters.Add((ushort)((Int32)val));
                        break;

                    default:
                        // Any other type, such as byte or long, is rejected here.
                        throw EnumUtils.UnrecognizedException(typecode, "Invalid data type for PMD Command Builder Value");

                }
            }

            return parameters.ToArray();
        }
    } // class
} // namespace
