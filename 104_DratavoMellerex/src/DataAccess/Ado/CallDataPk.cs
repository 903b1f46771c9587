/*
 * Holds just the Id of a call row, the key part of CallData, with no other columns.
 */
using System;

namespace Dratavo.Mellerex.DataAccess.Ado
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("DataAccessLayer Generator", "1.0.7984.6156")]
    public class CallDataPk
    {
        //*************
        // Properties
        //*************

        public Guid Id
        {
            get;
            set;
        }

        //*************
        // Construction
        //*************

        public CallDataPk()
        {
        }
    }
}
