/*
 * Assembly-level attribute, repeatable, whose constructor takes a name but keeps no state.
 */
using System;

namespace vc.cppcli.attributes.i
{
   [AttributeUsage( AttributeTargets.Assembly, AllowMultiple = true )]
   internal class CppInlineNamespaceAttribute : Attribute
   {
      public CppInlineNamespaceAttribute( string name )
      {
      }
   }
}
