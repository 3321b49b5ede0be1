using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using ixrinia.Utilities;
using System;
using System.Data.OleDb;
using Action = ixrinia.Runtime.Action;

namespace ixrinia.Actions
{
}
