/*
 * Writes inventory makes and models. addMake and addModel insert a row into ICMakes or ICModels
 * through DG.DB.SQLStatement and return the inserted ID wrapped in an eaCodeType. saveModel loads
 * an existing model through CoICModel and copies onto it only the ModelData fields flagged Valid.
 * addModel2 inserts the base row and then passes the same ModelData to saveModel to apply the
 * rest. The WS_Utils ensure helpers are called on make, category and model values before their IDs
 * are read.
 */
using System;

namespace WSObjects
{
    public class WS_MakeModel
    {

        /// <summary>
        /// Adds a Model to the ICModels table.
        /// * ModelName(Model),
        /// * Description,
        /// * ModelCategory,
        /// * Make
        /// </summary>
        /// <param name="modelName">Validated Code Value</param>
        /// <param name="make"></param>
        /// <param name="description"></param>
        /// <param name="modelCategory"></param>
        /// <param name="auth"></param>
        /// <returns></returns>
        public WSTypes.eaCodeType addModel(WSTypes.String_ex modelName, WSTypes.eaCodeType make, WSTypes.String_ex description, WSTypes.eaCodeType modelCategory, AuthInfo auth)
        {
            // All four inputs must be Valid; an invalid one throws before any database work.
            if (!modelName.Valid || !description.Valid || !modelCategory.Valid || !make.Valid)
            {
                throw new Exception("Model, Description, ModelCategory and Make are required fields.");
            }
            // Both helpers take their argument by ref and run before make.ID.Value and
            // modelCategory.ID.Value are read for the insert below.
            WS_Utils.ensureMakeID(ref make);
            WS_Utils.ensureModelCategoryID(ref modelCategory);

            DG.DB.SQLStatement sqlStatement = new DG.DB.SQLStatement("ICModels");
            // The trailing number is the length passed to addString for each column: 32 for Model,
            // 64 for Description and Remarks, 8 for the user IDs.
            sqlStatement.addString("Model", modelName.Value, 32);
            sqlStatement.addString("Description", description.Value, 64);
            sqlStatement.addInt("MakeId", make.ID.Value);
            sqlStatement.addInt("ModelCategoryId", modelCategory.ID.Value);
            // A new model always starts with empty Remarks and Active set to true.
            sqlStatement.addString("Remarks", System.String.Empty, 64);
            sqlStatement.addBool("Active", true);
            sqlStatement.addString("UpdatorID", auth.User, 8);
            sqlStatement.addString("CreatorID", auth.User, 8);

            // The value returned by the Insert execution is used as the new model's ID and is the
            // only field set on the returned eaCodeType.
            int ModelID = DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.Insert, true);

            WSTypes.eaCodeType rtn = new WSTypes.eaCodeType();
            rtn.ID = new WSTypes.Int_ex() { Valid = true, Value = ModelID };

            return rtn;
        }

        /// <summary>
        /// Add a model with the most commonly provided options; doesn't update remarks field
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="Model"></param>
        /// <returns></returns>
        public WSTypes.eaCodeType addModel2(AuthInfo auth, ModelData Model)
        {
            // Make is optional here, unlike in addModel; Category must still be Valid.
            if (!Model.Model.Valid || !Model.Description.Valid || !Model.Category.Valid)
            {
                throw new Exception("Model, Description and ModelCategory are required fields.");
            }
            if (Model.Make.Valid)
                WS_Utils.ensureMakeID(ref Model.Make);
            WS_Utils.ensureModelCategoryID(ref Model.Category);

            DG.DB.SQLStatement sqlStatement = new DG.DB.SQLStatement("ICModels");
            // The name is read from Model.Model.Code, while the check above only tests
            // Model.Model.Valid.
            sqlStatement.addString("Model", Model.Model.Code.Value, 32);
            sqlStatement.addString("Description", Model.Description.Value, 64);
            // With no valid make, the MakeId column gets DG.DB.Utils.Basic.IDNull.
            sqlStatement.addInt("MakeId", Model.Make.Valid ? Model.Make.ID.Value : DG.DB.Utils.Basic.IDNull);
            sqlStatement.addInt("ModelCategoryId", Model.Category.ID.Value);
            sqlStatement.addString("Remarks", System.String.Empty, 64);
            sqlStatement.addBool("Active", true);
            sqlStatement.addString("UpdatorID", auth.User, 8);
            sqlStatement.addString("CreatorID", auth.User, 8);

            // The inserted ID is discarded. saveModel finds the row again through ensureModelID on
            // Model.Model, and then writes Description, category and any other Valid fields onto
            // it a second time.
            DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.Insert, true);

            return saveModel(auth, Model);
        }

        /// <summary>
        /// Accepts Model Object.  Only valid properties are Saved, all others are ignored.  Returns the ModelID, and Valid tag
        /// based on the successfulness of the save.
        /// </summary>
        /// <param name="Model">Must Supply a valid Model.Code</param>
        /// <returns>Model ID, and if the save was successful</returns>
        public WSTypes.eaCodeType saveModel(AuthInfo auth, ModelData Model)
        {
            try
            {
                // Model.Model is passed by ref, so the caller's ModelData holds whatever
                // ensureModelID sets, and that same eaCodeType is the return value.
                WS_Utils.ensureModelID(ref Model.Model);

                DG.EA.BL.CoICModel Mdl = new DG.EA.BL.CoICModel();
                Mdl.Load(Model.Model.ID.Value);

                // Each property is assigned only when its wrapper is Valid, so fields that were
                // not supplied keep the values that Load read from the database.
                if (Model.Accessory.Valid)
                {
                    Mdl.IsAccessory = Model.Accessory.Value;
                }
                if (Model.Active.Valid)
                {
                    Mdl.Active = Model.Active.Value;
                }
                // The category is applied only when Category.Code is Valid, so a category given by
                // ID alone is not written here.
                if (Model.Category.Code.Valid)
                {
                    WS_Utils.ensureModelCategoryID(ref Model.Category);
                    Mdl.ModelCategoryID = Model.Category.ID.Value;
                }
                if (Model.Description.Valid)
                {
                    Mdl.Description = Model.Description.Value;
                }
                if (Model.IntroductionDate.Valid)
                {
                    Mdl.IntroductionDate = Model.IntroductionDate.Value;
                }
                if (Model.Host.Valid)
                {
                    Mdl.IsHost = Model.Host.Value;
                }
                if (Model.Metered.Valid)
                {
                    Mdl.IsMetered = Model.Metered.Value;
                }
                if (Model.MeterInstructions.Valid)
                {
                    Mdl.MeterInstructions = Model.MeterInstructions.Value;
                }
                if (Model.MfgDiscontinuedDate.Valid)
                {
                    Mdl.MfgDiscontinuedDate = Model.MfgDiscontinuedDate.Value;
                }
                if (Model.RequireMeteronServiceCalls.Valid)
                {
                    Mdl.RequireMeteronServiceCalls = Model.RequireMeteronServiceCalls.Value;
                }
                if (Model.ServiceDiscontinuedDate.Valid)
                {
                    Mdl.ServiceDiscontinuedDate = Model.ServiceDiscontinuedDate.Value;
                }

                Mdl.Save();

                return Model.Model;

            }
            catch (Exception e)
            {
                // The named transaction is rolled back before the exception is rethrown; this
                // method does not begin a transaction itself.
                DG.DB.Connection.RollbackTrans("WS_MakeModel.saveModel");
                throw e;
            }
        }

        /// <summary>
        /// AddMake
        /// * MakeName(Make),
        /// * MakeCode,
        /// * Description
        /// </summary>
        /// <param name="makeName"></param>
        /// <param name="description"></param>
        /// <param name="auth"></param>
        /// <returns>MAKEID Value on success</returns>
        public WSTypes.eaCodeType addMake(WSTypes.String_ex makeName, WSTypes.String_ex description, AuthInfo auth)
        {
            // Both the name and the description are required. Remarks is written empty and Active
            // true, the same as for models.
            if (!makeName.Valid || !description.Valid)
            {
                throw new Exception("Make and Description are required fields.");
            }

            DG.DB.SQLStatement sqlStatement = new DG.DB.SQLStatement("ICMakes");
            sqlStatement.addString("Make", makeName.Value, 32);
            sqlStatement.addString("Description", description.Value, 64);
            sqlStatement.addString("Remarks", System.String.Empty, 64);
            sqlStatement.addBool("Active", true);
            sqlStatement.addString("UpdatorID", auth.User, 8);
            sqlStatement.addString("CreatorID", auth.User, 8);

            // As in addModel, the result of the Insert execution becomes the returned ID.
            int MakeID = DG.DB.Connection.ExecuteStatement(sqlStatement, DG.DB.SQLStatement.StatementType.Insert, true);

            WSTypes.eaCodeType rtn = new WSTypes.eaCodeType();
            rtn.ID = new WSTypes.Int_ex() { Valid = true, Value = MakeID };

            return rtn;
        }
    }
}
