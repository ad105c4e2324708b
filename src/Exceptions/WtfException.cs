/*
 * Exception with the three usual constructors; JournalRepository throws it when it has no
 * transaction source.
 */
namespace ProjectLegolas.XAdapter.Exceptions;

public class WtfException : Exception
{
    public WtfException() { }
    public WtfException(string message) : base(message) { }
    public WtfException(string message, Exception innerException) : base(message, innerException) { }
}
