/*
 * Declares a callback type that receives one DbConnection and returns nothing, so a handler can
 * act only through that connection.
 */
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Linq.Expressions;
using System.Net.NetworkInformation;
using System.Xml.XPath;
using System.ComponentModel.DataAnnotations;

using ixrinia.Communications;
using ixrinia.Ddm;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Database
{
    public delegate void PoolDbConnectionDelegate(DbConnection dbConnection);
}
