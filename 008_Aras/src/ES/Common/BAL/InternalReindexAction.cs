/*
 * Lists four named actions, Start, Stop, Continue and Status, with no explicit values.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Schema;

namespace Aras.ES.Common.BAL
{
   public enum InternalReindexAction
   {
      Start,
      Stop,
      Continue,
      Status
   }
}
