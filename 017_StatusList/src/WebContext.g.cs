namespace StatusList
{
    public sealed class WebContext : System.Windows.Ria.WebContextBase
    {
        public WebContext()
        {
        }

        public new static WebContext Current
        {
            get
            {
                return (WebContext)System.Windows.Ria.WebContextBase.Current;
            }
        }
    }
}
