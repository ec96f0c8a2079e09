using System.Collections;
using Cyrotor.Xml;

namespace Cyrotor.Unity.Game
{
    /// <summary>
    /// A part of an empire's government (a department): made by the empire's CreateAgencies, initialized, then
    /// loaded with the game; it registers its turn passes on the empire and saves what it holds.
    /// </summary>
    public abstract class Agency
    {
        protected Agency(Empire empire)
        {
            this.Empire = empire;
        }

        /// <summary>
        /// A turn pass: runs for the state and the pass name it was registered under.
        /// </summary>
        public delegate IEnumerator Action(string context, string name);

        public Empire Empire { get; private set; }

        public IEnumerator Initialize()
        {
            return this.OnInitialize();
        }

        public IEnumerator Load()
        {
            return this.OnLoad();
        }

        public IEnumerator LoadGame(Game game)
        {
            return this.OnLoadGame(game);
        }

        public void Release()
        {
            this.OnRelease();
        }

        public virtual void ReadXml(XmlReader reader)
        {
        }

        public virtual void WriteXml(XmlWriter writer)
        {
        }

        protected virtual IEnumerator OnInitialize()
        {
            yield break;
        }

        protected virtual IEnumerator OnLoad()
        {
            yield break;
        }

        protected virtual IEnumerator OnLoadGame(Game game)
        {
            yield break;
        }

        protected virtual void OnRelease()
        {
        }
    }
}
