/*
 * Builds SQLite script text that emulates an auto-increment column using a counter table and an
 * AFTER INSERT trigger. The script is only returned, not executed.
 */
namespace MiraVia.Sqlite
{
   internal class TriggerAutoIncremet
    {
        string query;

        internal string TriggerAutoIncremet_(string nomeTrigger, string tabela, string campo)
        {

             // The trigger increments the table's row in auto_increment, then writes that value
             // into campo of the inserted row, matched by ROWID. If no counter row exists, the
             // subquery yields NULL.
             query = "CREATE TABLE IF NOT EXISTS auto_increment (value INT, table_name TEXT);\n\r" +

                "CREATE TRIGGER [" + nomeTrigger + "] AFTER INSERT ON[" + tabela + "] \n" +
                    "BEGIN \n" +
                        "UPDATE " +
                            " auto_increment \n" +
                        "SET " +
                            "    value = value + 1 \n" +
                        "WHERE " +
                            "table_name = '" + tabela + "'; \n" +
                        "UPDATE " + tabela + " \n" +
                        "SET " + campo + " = ( \n" +
                            "SELECT " +
                                "value \nFROM auto_increment \nWHERE table_name = '" + tabela + "') \n" +
                            " WHERE ROWID = new.ROWID; \n" +
                    " END; ";
            return query;
        }


    }
}
