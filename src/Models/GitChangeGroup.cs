/*
 * Names the three groups a changed file can belong to.
 */
namespace ProjectHub.Models;

public enum GitChangeGroup
{
    Staged,
    Unstaged,
    Untracked
}
