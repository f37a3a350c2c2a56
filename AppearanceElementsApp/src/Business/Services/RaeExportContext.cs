using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using Jalsavo.DataVault.Entities.Business.Meta;

namespace AppearanceElementsApp.Business.Services;

/// <summary>
/// Selects the measurements a RAE export writes: the Vault they come from, the filter that
/// picks them and the key they are ordered by.
/// </summary>
public record RaeExportContext(string VaultIdentifier,
                               Expression<Func<MeasurementMeta, bool>> SearchPredicate,
                               Expression<Func<MeasurementMeta, object>> OrderPredicate)
{
}
