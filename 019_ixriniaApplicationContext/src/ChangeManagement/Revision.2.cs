namespace ixrinia.ApplicationContext.ChangeManagement
{
}
