/*
 * Names the three screen layers a session exposes, matching IHttpSession's BaseScreen,
 * MasterScreen and TopScreen properties.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using obderio.Web;
using obderio.Web.Extensions;
using ixrinia.ApplicationContext;
using ixrinia.Fields;
using ixrinia.OpenAccess;
using ixrinia.Utilities;

namespace obderio.Models.Session
{
    public enum ScreenType
    {
        BaseScreen,
        MasterScreen,
        TopScreen,
    }
}
