/*
 * Extends the exception model with a SqlException's procedure, line number, server and source, and
 * also appends them to the message. The exception constructors let the base capture the type,
 * message and stack first, and then Initialize reads the SQL fields. The message-only constructors
 * leave those fields unset.
 */
using System.Data.SqlClient;
using DotNetAgent.BasicTypes.Exceptions;
using System.Text;

namespace DotNetAgent.Util.Exceptions
{
    public class SqlExceptionModel : ExceptionModel, ISqlException
    {
        public SqlExceptionModel(string message, string exceptionType) : base(message, exceptionType)
        {
        }

        public SqlExceptionModel(SqlException ex, bool bCopyStack = true) : base(ex, bCopyStack)
        {
            Initialize(ex);
        }

        public SqlExceptionModel(string message, string exceptionType, string exceptionLevel) : base(message, exceptionType, exceptionLevel)
        {
        }

        public SqlExceptionModel(SqlException ex, string exceptionLevel, bool bCopyStack = true) : base(ex, exceptionLevel, bCopyStack)
        {
            Initialize(ex);
        }

        /// <summary>
        /// Appends to the current Message, so each call adds another bracketed suffix.
        /// </summary>
        public void Initialize(SqlException ex)
        {
            Procedure = ex.Procedure;
            LineNumber = ex.LineNumber;
            Server = ex.Server;
            Source = ex.Source;
            SetMessage();
        }

        private void SetMessage()
        {
            if (!string.IsNullOrEmpty(Message))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(Message);
                sb.Append(" [");
                if (!string.IsNullOrEmpty(Procedure))
                {
                    sb.Append("Procedure : " + Procedure + ", ");
                    sb.Append("LineNumber : " + LineNumber + ", ");
                }
                if (!string.IsNullOrEmpty(Server))
                    sb.Append("Server : " + Server + ", ");
                sb.Append("Source : " + Source);
                sb.Append("]");
                Message = sb.ToString();
            }
        }

        public string Procedure { get; private set; }

        public int LineNumber { get; private set; }

        public string Server { get; private set; }

        public string Source { get; private set; }
    }
}
