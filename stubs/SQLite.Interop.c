/*
 * Stand-in for the native SQLite.Interop.dll of System.Data.SQLite, whose package ships it for
 * Windows only. It defines the *_interop and interop_* functions that System.Data.SQLite calls on
 * this project's paths, each handing on to the plain sqlite3 function of Debian's libsqlite3; every
 * other sqlite3_* name that the managed code imports resolves through libsqlite3 itself.
 * The build compiles it with gcc into SQLite.Interop.dll beside the assemblies.
 */
#include <string.h>
#include <sqlite3.h>

/* last_rows_affected(): the rows that the last statement changed (read back by the EF6 INSERT). */
static void last_rows_affected(sqlite3_context *context, int argc, sqlite3_value **argv)
{
  (void)argc;
  (void)argv;
  sqlite3_result_int(context, sqlite3_changes(sqlite3_context_db_handle(context)));
}

static const char *with_length(const char *text, int *length)
{
  *length = text ? (int)strlen(text) : 0;
  return text;
}

int sqlite3_open_interop(const char *filename, const char *vfsName, int flags, int extFuncs, sqlite3 **db)
{
  (void)extFuncs;
  int result = sqlite3_open_v2(filename, db, flags, vfsName);
  if (result == SQLITE_OK)
    result = sqlite3_create_function(*db, "last_rows_affected", 0, SQLITE_UTF8, 0, last_rows_affected, 0, 0);
  return result;
}

int sqlite3_close_interop(sqlite3 *db) { return sqlite3_close_v2(db); }

int sqlite3_prepare_interop(sqlite3 *db, const char *sql, int bytes, sqlite3_stmt **statement, const char **tail, int *tailLength)
{
  int result = sqlite3_prepare_v2(db, sql, bytes, statement, tail);
  with_length(*tail, tailLength);
  return result;
}

int sqlite3_finalize_interop(sqlite3_stmt *statement) { return sqlite3_finalize(statement); }

int sqlite3_reset_interop(sqlite3_stmt *statement) { return sqlite3_reset(statement); }

int sqlite3_changes_interop(sqlite3 *db) { return sqlite3_changes(db); }

const char *sqlite3_errmsg_interop(sqlite3 *db, int *length) { return with_length(sqlite3_errmsg(db), length); }

const char *sqlite3_bind_parameter_name_interop(sqlite3_stmt *statement, int index, int *length)
{
  return with_length(sqlite3_bind_parameter_name(statement, index), length);
}

const char *sqlite3_column_name_interop(sqlite3_stmt *statement, int column, int *length)
{
  return with_length(sqlite3_column_name(statement, column), length);
}

const char *sqlite3_column_decltype_interop(sqlite3_stmt *statement, int column, int *length)
{
  return with_length(sqlite3_column_decltype(statement, column), length);
}

const char *sqlite3_column_database_name_interop(sqlite3_stmt *statement, int column, int *length)
{
  return with_length(sqlite3_column_database_name(statement, column), length);
}

const char *sqlite3_column_table_name_interop(sqlite3_stmt *statement, int column, int *length)
{
  return with_length(sqlite3_column_table_name(statement, column), length);
}

const char *sqlite3_column_origin_name_interop(sqlite3_stmt *statement, int column, int *length)
{
  return with_length(sqlite3_column_origin_name(statement, column), length);
}

const unsigned char *sqlite3_column_text_interop(sqlite3_stmt *statement, int column, int *length)
{
  const unsigned char *text = sqlite3_column_text(statement, column);
  *length = sqlite3_column_bytes(statement, column);
  return text;
}

const unsigned char *sqlite3_value_text_interop(sqlite3_value *value, int *length)
{
  const unsigned char *text = sqlite3_value_text(value);
  *length = sqlite3_value_bytes(value);
  return text;
}

int sqlite3_table_column_metadata_interop(sqlite3 *db, const char *dbName, const char *tableName, const char *columnName,
                                          const char **dataType, const char **collation, int *notNull, int *primaryKey,
                                          int *autoIncrement, int *dataTypeLength, int *collationLength)
{
  *dataType = *collation = 0;
  int result = sqlite3_table_column_metadata(db, dbName, tableName, columnName, dataType, collation, notNull, primaryKey, autoIncrement);
  with_length(*dataType, dataTypeLength);
  with_length(*collation, collationLength);
  return result;
}

const char *interop_libversion(void) { return sqlite3_libversion(); }

const char *interop_sourceid(void) { return sqlite3_sourceid(); }

int interop_compileoption_used(const char *name) { return sqlite3_compileoption_used(name); }

const char *interop_compileoption_get(int index) { return sqlite3_compileoption_get(index); }
