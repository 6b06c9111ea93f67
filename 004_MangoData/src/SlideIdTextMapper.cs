/*
 * Rewrites a string by replacing each character that appears in a fixed substitution table and
 * leaving every other character unchanged.
 */
using System;
using System.Collections.Generic;
using FenteRia;

namespace Mango.Data
{
    public static class SlideIdTextMapper
    {
        /// <summary>
        /// This table is filled once by the static constructor and only read afterwards.
        /// </summary>
        static private Dictionary<char, char> m_transformedCharacterDictionary;
        static SlideIdTextMapper()
        {
            InitializeTransformDictionary();
        }

        static void InitializeTransformDictionary()
        {
            m_transformedCharacterDictionary = new Dictionary<char, char>();
            m_transformedCharacterDictionary['<'] = '{';
            m_transformedCharacterDictionary['>'] = '}';
            m_transformedCharacterDictionary['\\'] = '!';
            // Backslash, pipe and slash all map to '!', so the mapping cannot be reversed.
            m_transformedCharacterDictionary['|'] = '!';
            m_transformedCharacterDictionary['/'] = '!';
            m_transformedCharacterDictionary[':'] = 'x';
            m_transformedCharacterDictionary['*'] = '+';
            m_transformedCharacterDictionary['?'] = '+';
        }

        public static string TransformInvalidCharacters(string s)
        {
            // Null and empty input are returned as they are.
            if (String.IsNullOrEmpty(s))
                return s;

            var chars = s.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Example: "a<b:c?" becomes "a{bxc+".
                if (m_transformedCharacterDictionary.ContainsKey(chars[i]))
                    chars[i] = m_transformedCharacterDictionary[chars[i]];
            }

            return new String(chars);
        }
    }
}
