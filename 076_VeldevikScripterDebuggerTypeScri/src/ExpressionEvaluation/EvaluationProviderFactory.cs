/*
 * Chooses the provider for one expansion request from the options and from the specifiers on the
 * expression. The checks run in a fixed order, the first match wins, and SmartEvaluationProvider
 * is the default.
 */
namespace Veldevik.Scripter.Debugger.TypeScript.ExpressionEvaluation
{
    internal class EvaluationProviderFactory
    {
        private readonly IEvaluationProviderSite site;

        public EvaluationProviderFactory(IEvaluationProviderSite site)
        {
            this.site = site;
        }

        public EvaluationProvider CreateProvider(string expression, EvaluationOptions options)
        {
            // The legacy flag wins over any specifiers on the expression.
            if (options.HasFlag(EvaluationOptions.LegacyAllMembersMode))
            {
                return new AllMembersProvider(site);
            }

            if (RawListViewProvider.IsFormatSupported(expression))
            {
                return new RawListViewProvider(site);
            }

            if (EnumerableProvider.IsFormatSupported(expression))
            {
                return new EnumerableProvider(site);
            }

            // The combined static-and-hidden test must come before the single hidden and static
            // tests, or "obj, static, hidden" would be routed to one of those providers instead.
            if (NonPublicStaticMembersProvider.IsFormatSupported(expression))
            {
                return new NonPublicStaticMembersProvider(site);
            }

            if (NonPublicInstanceMembersProvider.IsFormatSupported(expression))
            {
                return new NonPublicInstanceMembersProvider(site);
            }

            if (StaticMembersProvider.IsFormatSupported(expression))
            {
                return new StaticMembersProvider(site);
            }

            return new SmartEvaluationProvider(site);
        }
    }
}
