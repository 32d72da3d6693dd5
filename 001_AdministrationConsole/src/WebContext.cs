/*
 * Application web context; Current casts the base singleton to this type, so the cast throws if
 * another context type is registered.
 */
using System.Windows.Ria;

namespace AdministrationConsole
{
    public sealed class WebContext : WebContextBase
    {
        #region Constructors

        public WebContext()
        {
        }

        #endregion

        #region Properties

        public static new WebContext Current
        {
            get
            {
                return (WebContext)WebContextBase.Current;
            }
        }

        #endregion
    }
}
