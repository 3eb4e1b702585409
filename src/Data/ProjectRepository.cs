/*
 * Stores root folders and discovered projects in one SQLite file and reads the project list back
 * with each project's root folder. The constructor creates the folder and both tables, so it has
 * to run before any query. Every method opens its own short-lived connection. Saves are upserts
 * keyed on the unique Path column, and all writes go through ExecuteScalarAsync, which binds named
 * parameters and sends null as a database NULL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using ProjectHub.Models;

namespace ProjectHub.Data;

/// <summary>
/// Keeps root folders and projects in a SQLite file. Times are stored as given and read back as
/// UTC.
/// </summary>
public sealed class ProjectRepository
{
    /// <summary>
    /// Built once from the database path and reused for every connection.
    /// </summary>
    private readonly string _connectionString;

    public ProjectRepository(string databasePath)
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(databasePath));
        // Skipped when the full path has no parent folder, such as a drive root.
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }

        _connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString();
        using var connection = Open();
        using var command = connection.CreateCommand();
        // IF NOT EXISTS lets the constructor run on every start without touching existing tables
        // or rows. The UNIQUE constraints on Path are what the ON CONFLICT clauses in the save
        // methods rely on.
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS RootFolders (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Name TEXT NOT NULL,
                Path TEXT NOT NULL UNIQUE,
                AddedAtUtc TEXT NOT NULL,
                LastScannedAtUtc TEXT NOT NULL
            );
            CREATE TABLE IF NOT EXISTS Projects (
                Id INTEGER PRIMARY KEY AUTOINCREMENT,
                Name TEXT NOT NULL,
                Path TEXT NOT NULL UNIQUE,
                LanguagesCsv TEXT NOT NULL,
                AddedAtUtc TEXT NOT NULL,
                LastOpenedAtUtc TEXT,
                LastModifiedAtUtc TEXT NOT NULL,
                RootFolderId INTEGER REFERENCES RootFolders(Id),
                ProjectType TEXT
            );
            """;
        command.ExecuteNonQuery();
    }

    public async Task<IReadOnlyList<ProjectModel>> GetProjectsAsync()
    {
        await using var connection = Open();
        await using var command = connection.CreateCommand();
        // The LEFT JOIN keeps projects whose RootFolderId is null or matches no row; their root
        // folder name and path then come back null.
        command.CommandText = """
            SELECT p.Id, p.Name, p.Path, p.LanguagesCsv, p.AddedAtUtc, p.LastOpenedAtUtc, p.LastModifiedAtUtc,
                   p.RootFolderId, r.Name, r.Path, p.ProjectType
            FROM Projects p LEFT JOIN RootFolders r ON r.Id = p.RootFolderId
            """;
        await using var reader = await command.ExecuteReaderAsync();
        var projects = new List<ProjectModel>();
        while (await reader.ReadAsync())
        {
            // Ordinals follow the SELECT list. Nullable columns are checked with IsDBNull before
            // they are read, and every date is relabelled as UTC.
            projects.Add(new ProjectModel
            {
                Id = reader.GetInt64(0),
                Name = reader.GetString(1),
                Path = reader.GetString(2),
                LanguagesCsv = reader.GetString(3),
                AddedAtUtc = Utc(reader.GetDateTime(4)),
                LastOpenedAtUtc = reader.IsDBNull(5) ? null : Utc(reader.GetDateTime(5)),
                LastModifiedAtUtc = Utc(reader.GetDateTime(6)),
                RootFolderId = reader.IsDBNull(7) ? null : reader.GetInt64(7),
                RootFolderName = reader.IsDBNull(8) ? null : reader.GetString(8),
                RootFolderPath = reader.IsDBNull(9) ? null : reader.GetString(9),
                ProjectType = reader.IsDBNull(10) ? null : reader.GetString(10)
            });
        }

        return projects;
    }

    /// <summary>
    /// A folder already saved under the same path keeps its id and AddedAtUtc; its name and scan
    /// time are updated. Returns the row's id.
    /// </summary>
    public Task<long> SaveRootFolderAsync(RootFolderModel rootFolder)
    {
        // RETURNING Id yields the row id after both an insert and an update, and
        // ExecuteScalarAsync returns it as the result.
        return ExecuteScalarAsync(
            """
            INSERT INTO RootFolders (Name, Path, AddedAtUtc, LastScannedAtUtc)
            VALUES ($name, $path, $added, $scanned)
            ON CONFLICT(Path) DO UPDATE SET Name = excluded.Name, LastScannedAtUtc = excluded.LastScannedAtUtc
            RETURNING Id
            """,
            ("$name", rootFolder.Name),
            ("$path", rootFolder.Path),
            ("$added", rootFolder.AddedAtUtc),
            ("$scanned", rootFolder.LastScannedAtUtc));
    }

    /// <summary>
    /// A project already saved under the same path keeps its id, AddedAtUtc and LastOpenedAtUtc;
    /// the other fields are updated. Returns the row's id.
    /// </summary>
    public Task<long> SaveProjectAsync(ProjectModel project)
    {
        // LastOpenedAtUtc is written here only on insert; after that, only UpdateLastOpenedAsync
        // changes it.
        return ExecuteScalarAsync(
            """
            INSERT INTO Projects (Name, Path, LanguagesCsv, AddedAtUtc, LastOpenedAtUtc, LastModifiedAtUtc, RootFolderId, ProjectType)
            VALUES ($name, $path, $languages, $added, $opened, $modified, $rootFolderId, $type)
            ON CONFLICT(Path) DO UPDATE SET Name = excluded.Name, LanguagesCsv = excluded.LanguagesCsv,
                LastModifiedAtUtc = excluded.LastModifiedAtUtc, RootFolderId = excluded.RootFolderId,
                ProjectType = excluded.ProjectType
            RETURNING Id
            """,
            ("$name", project.Name),
            ("$path", project.Path),
            ("$languages", project.LanguagesCsv),
            ("$added", project.AddedAtUtc),
            ("$opened", project.LastOpenedAtUtc),
            ("$modified", project.LastModifiedAtUtc),
            ("$rootFolderId", project.RootFolderId),
            ("$type", project.ProjectType));
    }

    public Task UpdateLastOpenedAsync(long projectId, DateTime openedAtUtc)
    {
        // The statement has no RETURNING clause, so the scalar is null and becomes 0, which this
        // method discards. An unknown id updates no row and raises no error.
        return ExecuteScalarAsync(
            "UPDATE Projects SET LastOpenedAtUtc = $opened WHERE Id = $id",
            ("$opened", openedAtUtc),
            ("$id", projectId));
    }

    public void RenameProject(long projectId, string name)
    {
        // Runs the same update synchronously by blocking until the task completes.
        ExecuteScalarAsync(
            "UPDATE Projects SET Name = $name WHERE Id = $id",
            ("$name", name),
            ("$id", projectId)).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Returns an already open connection; callers own it and dispose it through using.
    /// </summary>
    private SqliteConnection Open()
    {
        var connection = new SqliteConnection(_connectionString);
        connection.Open();
        return connection;
    }

    /// <summary>
    /// Each tuple becomes a named parameter, and a null value is bound as DBNull.Value so the
    /// column is written as NULL. The first column of the first row is converted to long; a
    /// statement that returns no row gives 0.
    /// </summary>
    private async Task<long> ExecuteScalarAsync(string sql, params (string Name, object? Value)[] parameters)
    {
        await using var connection = Open();
        await using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in parameters)
        {
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        }

        return Convert.ToInt64(await command.ExecuteScalarAsync() ?? 0L);
    }

    /// <summary>
    /// Changes only the Kind flag and keeps the clock value, so a stored 14:00 is read back as
    /// 14:00 UTC, whatever zone it was written in.
    /// </summary>
    private static DateTime Utc(DateTime value) => DateTime.SpecifyKind(value, DateTimeKind.Utc);
}
