namespace Raldevan.Shared.Tests;

/// <summary>
/// A taxonomy as the configuration service's result types carry it: five values read by
/// property name.
/// </summary>
public record TaxonomyTuple<TDomain, TSource, TCategory, TTechnology, TMechanism>(
    TDomain Domain, TSource Source, TCategory Category, TTechnology Technology, TMechanism Mechanism);
