/*
 * Keeps the Windsor container in a static field from which RedirectQBCommandHandler resolves its
 * message provider.
 */
using Castle.Windsor;

namespace Intuit.FenriVex.QBOWinClient.Features.QBCommands
{
    public class QBContainer
    {
        public static IWindsorContainer _container;

        public QBContainer(IWindsorContainer container)
        {
            _container = container;
        }
    }
}
