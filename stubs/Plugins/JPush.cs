// Stand-in of the JPush Unity plugin (JPush.JPushBinding): the push-notification service's binding. The
// alias the game registers for this device is kept here; nothing goes over the network.
namespace JPush
{
    public static class JPushBinding
    {
        /// <summary>The alias last set with setAlias.</summary>
        public static string Alias { get; private set; }

        public static void setAlias(string alias)
        {
            Alias = alias;
        }
    }
}
