using System;
using DG.DB;
using DG.DB.Utils;
using DG.Exceptions;

namespace DG.EA.BL
{
    /// <summary>An equipment model (ICModels): Load reads it, Save writes back what may be changed.</summary>
    public class CoICModel
    {
        public int ModelID { get; private set; }
        public string Model { get; private set; }
        public string Description { get; set; }
        public int ModelCategoryID { get; set; }
        public bool Active { get; set; }
        public bool IsHost { get; set; }
        public bool IsAccessory { get; set; }
        public bool IsMetered { get; set; }
        public bool RequireMeteronServiceCalls { get; set; }
        public string MeterInstructions { get; set; }
        /// <summary>Dates: DateTime.MinValue (or Basic.DateNull) for none.</summary>
        public DateTime IntroductionDate { get; set; }
        public DateTime MfgDiscontinuedDate { get; set; }
        public DateTime ServiceDiscontinuedDate { get; set; }

        /// <summary>Reads the model; throws when there is no such model.</summary>
        public void Load(int modelID)
        {
            Results rs = null;
            try
            {
                if (!Connection.GetResults("SELECT * FROM ICModels WHERE ModelID = " + modelID, out rs))
                    throw new InformationalException("Model " + modelID + " does not exist.");
                ModelID = modelID;
                Model = rs.NZFieldValueString("Model");
                Description = rs.NZFieldValueString("Description");
                ModelCategoryID = rs.NZFieldValueInt("ModelCategoryID");
                Active = rs.NZFieldValueBool("Active");
                IsHost = rs.NZFieldValueBool("IsHost");
                IsAccessory = rs.NZFieldValueBool("IsAccessory");
                IsMetered = rs.NZFieldValueBool("IsMetered");
                RequireMeteronServiceCalls = rs.NZFieldValueBool("RequireMeteronServiceCalls");
                MeterInstructions = rs.NZFieldValueString("MeterInstructions");
                IntroductionDate = rs.NZFieldValueDateTime("IntroductionDate");
                MfgDiscontinuedDate = rs.NZFieldValueDateTime("MfgDiscontinuedDate");
                ServiceDiscontinuedDate = rs.NZFieldValueDateTime("ServiceDiscontinuedDate");
            }
            finally
            {
                Connection.CloseResults(rs);
            }
        }

        /// <summary>Writes the model's properties back to its row.</summary>
        public void Save()
        {
            if (ModelID == Basic.IDNull)
                throw new InformationalException("Only a loaded model can be saved.");
            SQLStatement st = new SQLStatement("ICModels");
            st.addString("Description", Description ?? "");
            st.addPreparedString("ModelCategoryID", CoDBUtilities.IDValue(ModelCategoryID));
            st.addBool("Active", Active);
            st.addBool("IsHost", IsHost);
            st.addBool("IsAccessory", IsAccessory);
            st.addBool("IsMetered", IsMetered);
            st.addBool("RequireMeteronServiceCalls", RequireMeteronServiceCalls);
            st.addString("MeterInstructions", MeterInstructions ?? "");
            st.addZNDateTime("IntroductionDate", IntroductionDate);
            st.addZNDateTime("MfgDiscontinuedDate", MfgDiscontinuedDate);
            st.addZNDateTime("ServiceDiscontinuedDate", ServiceDiscontinuedDate);
            st.addString("UpdatorID", DG.Environment.Common.AppUserName);
            st.addPreparedString("LastUpdate", "GETDATE()");
            st.Where.Append("ModelID = " + ModelID);
            Connection.ExecuteStatement(st, SQLStatement.StatementType.Update);
        }
    }
}
