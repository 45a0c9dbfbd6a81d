/*
 * Database status callback; SimpleDownload passes the download percent as progress, which defaults
 * to zero.
 */
using Installer.Model;

namespace Installer.Events
{
    public delegate void DatabaseStatusHandler(STATUS_DB status, string descricao = null, int progress = 0);
}
