namespace Intuit.FenriVex.BizLogic.Authentication
{
    /// <summary>
    /// The online service's environments; QBOWebEnv maps each to its hosts and app token.
    /// </summary>
    public enum QBOWebEnvironmentType
    {
        Prod,
        QA,
        QA2,
        E2E,
        Golden,
        Silver_Develop,
        Silver_Master,
        Silver_Release,
        Perf
    }
}
