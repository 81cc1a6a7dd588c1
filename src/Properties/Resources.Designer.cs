namespace CD34_Update_Tool.Properties
{
    using System.Resources;

    /// <summary>
    /// Typed access to Resources.resx: the bundled firmware images.
    /// </summary>
    internal class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("CD34_Update_Tool.Properties.Resources", typeof(Resources).Assembly);

        internal static byte[] CD34_1_0_0_160
        {
            get { return (byte[])resourceManager.GetObject("CD34_1_0_0_160"); }
        }

        internal static byte[] CD34_2_0_0_160
        {
            get { return (byte[])resourceManager.GetObject("CD34_2_0_0_160"); }
        }
    }
}
