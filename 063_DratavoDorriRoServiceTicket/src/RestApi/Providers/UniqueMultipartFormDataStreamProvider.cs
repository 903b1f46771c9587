namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers
{
    /// <summary>
    /// Names each upload with a fresh random name, so uploads never overwrite one another.
    /// </summary>
    public class UniqueMultipartFormDataStreamProvider
    {
        public string UniqueFileName { get; private set; }

        public string NewFileName()
        {
            UniqueFileName = Guid.NewGuid().ToString("N");
            return UniqueFileName;
        }
    }
}
