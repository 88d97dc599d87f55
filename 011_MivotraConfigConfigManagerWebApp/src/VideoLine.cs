/*
 * A numbered, named video line whose fields are set only in the constructor, with value equality
 * on both.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Abstractions
{
    public sealed class VideoLine
    {
        public int Number { get; private set; }

        public string Name { get; private set; }

        public VideoLine(int index, string name)
        {
            Number = index;
            Name = name;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is VideoLine other))
            {
                return false;
            }

            // Name is compared with string ==, which is ordinal and case-sensitive; two null Names
            // count as equal.
            return Number == other.Number && Name == other.Name;
        }

        public override int GetHashCode()
        {
            // Equal lines always get the same hash; for example, Number 3 with a null Name hashes
            // to 3 ^ 0 = 3.
            return Number.GetHashCode() ^ (Name?.GetHashCode() ?? 0);
        }
    }
}
