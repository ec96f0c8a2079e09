using Cyrotor.Unity.Runtime;

namespace Cyrotor.Unity.Framework
{
    /// <summary>
    /// A build's version number and how far its internal features are open (see Accessibility).
    /// </summary>
    public class Version
    {
        public Version(System.Version number, Accessibility accessibility)
        {
            this.Number = number;
            this.Accessibility = accessibility;
        }

        public System.Version Number { get; private set; }

        public Accessibility Accessibility { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", this.Number, this.Accessibility);
        }
    }
}
