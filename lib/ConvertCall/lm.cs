namespace ConvertCall
{
    /// <summary>Licence-manager module numbers: the Module of a record checked out in CoSystem..CoCheckOuts.</summary>
    public class lm
    {
        public enum iLMModules
        {
            LMMODULE_SALESORDER = 1,
            LMMODULE_PURCHASEORDER = 2,
            LMMODULE_WORKORDER = 3,
            LMMODULE_CONTRACT = 4,
            LMMODULE_ITEM = 5,
            LMMODULE_EQUIPMENT = 6,
            LMMODULE_TRANSFERORDER = 7
        }
    }
}
