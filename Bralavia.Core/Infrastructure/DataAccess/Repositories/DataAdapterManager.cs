/*
 * Turns the rows of a command run on an open transaction into new T objects. Each column is
 * matched to the public property of the same name, and its value is converted to that property's
 * type, or to the underlying type when the property is nullable.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Core.Infrastructure.DataAccess.Repositories
{
    /// <summary>Runs commands and maps their rows on entities</summary>
    public class DataAdapterManager<T> where T : new()
    {
        /// <summary>Runs the command on the transaction's connection: one entity per row, each column on the property of its name</summary>
        public IEnumerable<T> Query(string commandText, IDbTransaction transaction, CommandType commandType)
        {
            var items = new List<T>();
            using (var command = transaction.Connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = commandText;
                command.CommandType = commandType;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var item = new T();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Every column that is not NULL needs a property of exactly its name;
                            // a missing one gives null here, and the SetValue below throws.
                            var property = typeof(T).GetProperty(reader.GetName(i));
                            // NULL columns are skipped, which leaves the property at its default:
                            // null for a long? ChipId, 0 for a decimal.
                            if (!reader.IsDBNull(i))
                            {
                                // Convert.ChangeType cannot target Nullable<T> itself. For
                                // example, an int 5 read into a decimal? property goes through
                                // decimal and becomes 5m.
                                property.SetValue(item, Convert.ChangeType(reader.GetValue(i), Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType));
                            }
                        }
                        items.Add(item);
                    }
                }
            }
            return items;
        }
    }
}
