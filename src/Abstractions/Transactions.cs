namespace ProjectLegolas.Abstractions.Transactions;

/// <summary>
/// A ledger transaction, kept by the transaction store that the journal is given.
/// </summary>
public interface ITransaction { }
