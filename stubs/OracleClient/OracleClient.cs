// Stand-in for System.Data.OracleClient, the Oracle client and server, which can't be had here.
// Only the members that src/ calls, handing every call on to PostgreSQL through Npgsql and
// behaving as the Oracle client does for that code.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.OracleClient
{
    public enum OracleType
    {
        Char,
        Float,
        Int32,
        NVarChar,
        Number,
        VarChar
    }

    /// <summary>
    /// Every database error (connecting, SQL, a procedure's RAISE) with the server's message.
    /// </summary>
    public sealed class OracleException : DbException
    {
        internal OracleException(NpgsqlException inner)
            : base(inner is PostgresException ? ((PostgresException)inner).MessageText : inner.Message, inner)
        {
        }
    }

    public sealed class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection Npgsql;

        /// <summary>
        /// Takes Oracle's form, Data Source=host[:port]/database;User Id=...;Password=...
        /// </summary>
        public OracleConnection(string connectionString)
        {
            DbConnectionStringBuilder oracle = new DbConnectionStringBuilder();
            oracle.ConnectionString = connectionString;
            // Only a Data Source of the form host[:port]/database is read. A net service name,
            // which the Oracle client resolves through its naming setup, does not match the
            // pattern here and leaves host and database empty.
            Match source = Regex.Match(oracle["Data Source"].ToString(), @"^([^:/]+)(?::(\d+))?/(.+)$");
            NpgsqlConnectionStringBuilder postgres = new NpgsqlConnectionStringBuilder();
            postgres.Host = source.Groups[1].Value;
            if (source.Groups[2].Success)
            {
                postgres.Port = int.Parse(source.Groups[2].Value);
            }
            postgres.Database = source.Groups[3].Value;
            postgres.Username = oracle["User Id"].ToString();
            postgres.Password = oracle["Password"].ToString();
            Npgsql = new NpgsqlConnection(postgres.ConnectionString);
        }

        // A connection that the code never closes goes back to the pool when it is collected, as
        // in the Oracle client; not while the process or domain ends, when the pool goes too.
        ~OracleConnection()
        {
            if (!Environment.HasShutdownStarted && !AppDomain.CurrentDomain.IsFinalizingForUnload())
            {
                Npgsql.Dispose();
            }
        }

        public ConnectionState State
        {
            get { return Npgsql.State; }
        }

        public void Open()
        {
            try
            {
                Npgsql.Open();
            }
            catch (NpgsqlException e)
            {
                throw new OracleException(e);
            }
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(Npgsql.BeginTransaction());
        }

        public void Close()
        {
            Npgsql.Close();
        }

        public void Dispose()
        {
            Npgsql.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    public sealed class OracleTransaction
    {
        internal readonly NpgsqlTransaction Npgsql;
        internal bool Completed;

        internal OracleTransaction(NpgsqlTransaction transaction)
        {
            Npgsql = transaction;
        }

        public void Commit()
        {
            Completed = true;
            try
            {
                Npgsql.Commit();
            }
            catch (NpgsqlException e)
            {
                throw new OracleException(e);
            }
        }

        public void Rollback()
        {
            Completed = true;
            Npgsql.Rollback();
        }
    }

    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter()
        {
        }

        public OracleParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        /// <summary>
        /// The OracleType is dropped, unlike in the Oracle client, which sets the parameter's type
        /// from it. ToNpgsql sends every value as untyped text anyway.
        /// </summary>
        public OracleParameter(string name, OracleType oracleType)
        {
            ParameterName = name;
        }

        public OracleParameter(string name, OracleType oracleType, int size)
        {
            ParameterName = name;
            Size = size;
        }

        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; }
        public override object Value { get; set; }

        /// <summary>
        /// Does nothing in this stub. The Oracle client sets the type back to the one inferred from
        /// Value.
        /// </summary>
        public override void ResetDbType()
        {
        }

        /// <summary>
        /// The name goes on lower-case without ':', the value as untyped text for the server to
        /// convert, an empty string as NULL, and OUT as INOUT.
        /// </summary>
        internal NpgsqlParameter ToNpgsql()
        {
            string text = Convert.ToString(Value, CultureInfo.InvariantCulture);
            NpgsqlParameter postgres = new NpgsqlParameter(ParameterName.TrimStart(':').ToLowerInvariant(), NpgsqlDbType.Unknown);
            postgres.Value = string.IsNullOrEmpty(text) ? (object)DBNull.Value : text;
            postgres.Direction = Direction == ParameterDirection.Output ? ParameterDirection.InputOutput : Direction;
            return postgres;
        }
    }

    public sealed class OracleParameterCollection
    {
        internal readonly List<OracleParameter> Items = new List<OracleParameter>();

        /// <summary>
        /// Finds a parameter by name whatever its case and leading ':'.
        /// </summary>
        public OracleParameter this[string parameterName]
        {
            // A name with no match gives null here, where the Oracle client's collection throws
            // IndexOutOfRangeException.
            get { return Items.Find(p => string.Equals(p.ParameterName.TrimStart(':'), parameterName.TrimStart(':'), StringComparison.OrdinalIgnoreCase)); }
        }

        public int Add(object value)
        {
            Items.Add((OracleParameter)value);
            return Items.Count - 1;
        }

        public void AddRange(Array values)
        {
            foreach (OracleParameter value in values)
            {
                Items.Add(value);
            }
        }

        public void Clear()
        {
            Items.Clear();
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
            CommandType = CommandType.Text;
            Parameters = new OracleParameterCollection();
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }
        public OracleConnection Connection { get; set; }
        public OracleParameterCollection Parameters { get; private set; }
        public OracleTransaction Transaction { get; set; }

        public int ExecuteNonQuery()
        {
            return Run(command => command.ExecuteNonQuery());
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Runs the command on PostgreSQL and copies the output values back into the parameters.
        /// A procedure call becomes CALL name(...); in text SQL NAME.nextval becomes
        /// nextval('NAME'). A transaction that was already committed or rolled back is left out,
        /// so the command runs on its own and is committed at once.
        /// </summary>
        internal T Run<T>(Func<NpgsqlCommand, T> execute)
        {
            string sql = CommandType == CommandType.Text
                ? Regex.Replace(CommandText, @"\b([A-Za-z_][\w$#]*(?:\.[A-Za-z_][\w$#]*)?)\.nextval\b", "nextval('$1')", RegexOptions.IgnoreCase)
                : CommandText;
            using (NpgsqlCommand command = new NpgsqlCommand(sql, Connection.Npgsql))
            {
                command.CommandType = CommandType;
                if (Transaction != null && !Transaction.Completed)
                {
                    command.Transaction = Transaction.Npgsql;
                }
                foreach (OracleParameter parameter in Parameters.Items)
                {
                    command.Parameters.Add(parameter.ToNpgsql());
                }
                T result;
                try
                {
                    result = execute(command);
                }
                catch (NpgsqlException e)
                {
                    throw new OracleException(e);
                }
                for (int i = 0; i < Parameters.Items.Count; i++)
                {
                    if (Parameters.Items[i].Direction != ParameterDirection.Input)
                    {
                        Parameters.Items[i].Value = command.Parameters[i].Value;
                    }
                }
                return result;
            }
        }
    }

    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter()
        {
        }

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
        {
            SelectCommand = new OracleCommand(selectCommandText, selectConnection);
        }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet)
        {
            return SelectCommand.Run(command => new NpgsqlDataAdapter(command).Fill(dataSet));
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            return SelectCommand.Run(command => new NpgsqlDataAdapter(command).Fill(dataSet, srcTable));
        }

        public int Fill(DataTable dataTable)
        {
            return SelectCommand.Run(command => new NpgsqlDataAdapter(command).Fill(dataTable));
        }

        public void Dispose()
        {
        }
    }
}
