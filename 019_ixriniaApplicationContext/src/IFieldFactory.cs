using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;

namespace ixrinia.ApplicationContext
{
    /// <summary>
    /// Builds the <see cref="Field"/> object of a screen for a host field, by its type or its
    /// class. <see cref="FieldFactory"/> is the implementation.
    /// </summary>
    public interface IFieldFactory
    {
        FieldClass DefaultClass(FieldType fieldType);

        ObjectMetaInfo GetObjectMetaInfo(ControlType controlType);

        Field CreateFieldByType(Screen screen, FieldType fieldType);

        Field CreateFieldByType(Screen screen, HostField hostField);

        Field CreateFieldByClass(Screen screen, FieldClass fieldClass);

        Field CreateFieldByClass(Screen screen, HostField hostField);

        Field CreateDefaultField(Screen screen, HostField hostField);
    }
}
