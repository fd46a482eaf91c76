// Stand-in for the Dravinor backend: the base of every stored record (an id and its time stamps).
using Newtonsoft.Json.Linq;

namespace Dravinor.StandIn.Server
{
    public abstract class Entity
    {
        public string Id = Store.NewId();
        public string CreatedAt = Store.Now();
        public string UpdatedAt = Store.Now();
        /// <summary>Fields stored as the client sent them and returned verbatim.</summary>
        public JObject Fields = new JObject();

        public void Touch() { UpdatedAt = Store.Now(); }
    }
}
