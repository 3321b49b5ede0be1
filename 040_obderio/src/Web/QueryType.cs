namespace obderio.Web
{
    /// <summary>
    /// Defines valid types of queries that the look obdeRio software can handle.
    /// </summary>
    public enum QueryType
    {
        /// <summary>
        /// Determines whether the query is Set, Form, File or Macro based on its file extension.
        /// </summary>
        Auto,

        /// <summary>
        /// Interprets the query as a Vision Set program.
        /// </summary>
        Set,

        /// <summary>
        /// Interprets the query as a Vision Form program.
        /// </summary>
        Form,

        /// <summary>
        /// Interprets the query as a Vision File Maintenance program.
        /// </summary>
        File,

        /// <summary>
        /// Interprets the query as a list of Looker macro script arguments.
        /// </summary>
        Macro,

        /// <summary>
        /// A query that names a connection.
        /// </summary>
        Connection,
    }
}
