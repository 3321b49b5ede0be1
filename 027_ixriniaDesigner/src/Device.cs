namespace ixrinia.Designer
{
    /// <summary>
    /// A client device whose screen size a form can be given from the designer's Device menu.
    /// </summary>
    public class Device
    {
        public Device(string name, int width, int height)
        {
            Name = name;
            Width = width;
            Height = height;
        }

        public string Name { get; }

        public int Width { get; }

        public int Height { get; }

        public override string ToString() => Name;
    }
}
