/*
 * Holds a fixed-length list of function argument values.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ixrinia.Objects;

namespace ixrinia.ApplicationContext
{
    public class FunctionArguments : IReadOnlyList<Value>
    {
        private readonly Value[] m_Arguments;

        public FunctionArguments(int length)
        {
            m_Arguments = new Value[length];
        }

        /// <summary>
        /// Keeps the array it is given, so writes through either reference are seen by both.
        /// </summary>
        public FunctionArguments(params Value[] arguments)
        {
            m_Arguments = arguments;
        }

        /// <summary>
        /// Reads past the end return default(Value), while writes past the end throw. Example: with
        /// two arguments, reading index 5 gives the default but writing it throws. A negative index
        /// throws from the array either way.
        /// </summary>
        public Value this[int index]
        {
            get
            {
                if (index < m_Arguments.Length)
                    return m_Arguments[index];
                else
                    return default(Value);
            }
            set
            {
                if (index >= m_Arguments.Length)
                    throw new ArgumentOutOfRangeException();
                m_Arguments[index] = value;
            }
        }

        public int Count
        {
            get { return m_Arguments.Length; }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_Arguments.GetEnumerator();
        }

        public IEnumerator<Value> GetEnumerator()
        {
            return m_Arguments.Cast<Value>().GetEnumerator();
        }
    }
}
