using System;
using DG.DB;

namespace DG.EA.BL
{
    /// <summary>
    /// The business objects' entry point on the thread's open company database (DG.DB.Connection): the G/L, I/C and
    /// A/R module objects. One instance per thread, like the data layer's connection.
    /// </summary>
    public class CoConnection
    {
        [ThreadStatic] static CoConnection _instance;

        public static CoConnection Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new CoConnection();
                return _instance;
            }
        }

        public CoGL GL { get; private set; }
        public CoIC IC { get; private set; }
        public CoAR AR { get; private set; }

        CoConnection()
        {
            GL = new CoGL();
            IC = new CoIC();
            AR = new CoAR();
        }

        /// <summary>Starts work on the company database the thread has open: fresh module objects; throws when none is open.</summary>
        public void InitOpen()
        {
            if (Connection.InternalConnection() == null)
                throw new InvalidOperationException("No company database is open.");
            GL = new CoGL();
            IC = new CoIC();
            AR = new CoAR();
        }
    }

    /// <summary>The inventory module.</summary>
    public class CoIC
    {
        /// <summary>The period I/C transactions post into (see CoDBUtilities.GL_GetPeriod).</summary>
        public int GetPostPeriod()
        {
            return CoDBUtilities.GetPostPeriod("ICClosed");
        }
    }
}
