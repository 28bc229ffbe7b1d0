/*
 * Holds four product flags for a server, all false until set; LoginManager.GetSupportProducts sets
 * SupportBase for a product named Vault and SupportWorkgroup for one named VaultPro.
 */
namespace PurgeDataHealing
{
  public  class ServerProducts
    {
        public bool SupportBase { get; set; }
        public bool SupportWorkgroup { get; set; }
        public bool SupportCollaboration { get; set; }
        public bool SupportPro { get; set; }

        public ServerProducts()
        {
            this.SupportBase = false;
            this.SupportWorkgroup = false;
            this.SupportCollaboration = false;
            this.SupportPro = false;
        }
    }
}
