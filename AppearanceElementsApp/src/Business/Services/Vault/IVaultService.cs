/*
 * Reads and writes measurements in vaults. Measurements are added with their meta and then
 * counted, fetched, paged, updated and deleted by vault id, identifier or LINQ expression. The
 * service also lists vaults, including the internal and local ones. Because it is an
 * IHostedService, the .NET generic host starts and stops it. MeasurementAdded and
 * MeasurementsChanged report mutations to listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using AppearanceElementsApp.Models;
using Microsoft.Extensions.Hosting;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;

namespace AppearanceElementsApp.Business.Services.Vault;

public interface IVaultService : IHostedService
{
    event EventHandler<string> MeasurementAdded;

    event EventHandler<VaultMeasurementsChangedEventArgs> MeasurementsChanged;

    Task AddComponentMeasurement(
        string vaultId,
        MeasurementMeta meta,
        MeasurementComponent component);
        
    Task<int> GetMeasurementsMetaCount(
        string vaultId,
        Expression<Func<MeasurementMeta, bool>> predicate);
        
    Task<int> GetMeasurementsCount(
        string vaultId,
        Expression<Func<MeasurementComponent, bool>> predicate);
        
    Task<List<Jalsavo.DataVault.Entities.Business.Vaults.Vault>> GetVaults(string ownerId, bool disableCache = false);
        
    Task<Jalsavo.DataVault.Entities.Business.Vaults.Vault> GetInternalVault();
        
    Task<Jalsavo.DataVault.Entities.Business.Vaults.Vault> GetLocalVault();
        
    Task<MeasurementMeta> GetMeasurementMeta(
        string vaultId,
        string measurementIdentifier);
        
    Task<MeasurementComponent> GetMeasurement(
        string vaultId,
        string measurementIdentifier,
        bool loadFiles);
        
    /// <summary>
    /// Finds the measurement by its source identifier instead of its vault measurement identifier.
    /// </summary>
    Task<MeasurementMeta> GetMeasurementMetaBySourceIdentifier(
        string vaultId,
        string sourceIdentifier);
        
    Task<MeasurementComponent> GetMeasurementBySourceIdentifier(
        string vaultId,
        string sourceIdentifier,
        bool loadFiles);
        
    /// <summary>
    /// Returns the component and meta for one measurement id together, as a named tuple.
    /// </summary>
    Task<(MeasurementComponent Measurement, MeasurementMeta Meta)> GetMeasurementAndMeta(
        string vaultId,
        string measurementId,
        bool loadFiles);
        
    /// <summary>
    /// Paged query: results are sorted by orderPredicate in the chosen direction, the first skip
    /// entries are passed over, and at most limit are returned. For example, skip 20 with limit 10
    /// gives the third page of ten.
    /// </summary>
    Task<IEnumerable<MeasurementMeta>> GetMeasurementsMetas(
        string vaultId,
        Expression<Func<MeasurementMeta, bool>> predicate,
        Expression<Func<MeasurementMeta, object>> orderPredicate,
        bool ascending,
        int skip,
        int limit);
        
    Task<IEnumerable<MeasurementComponent>> GetMeasurements(
        string vaultId,
        Expression<Func<MeasurementComponent, bool>> predicate,
        Expression<Func<MeasurementComponent, object>> orderPredicate,
        bool ascending,
        int skip,
        int limit,
        bool loadFiles);
        
    Task<MeasurementMeta> UpdateMeasurementMeta(
        string vaultId,
        MeasurementMeta updatedMeta);
        
    Task<MeasurementComponent> UpdateMeasurement(
        string vaultId,
        MeasurementComponent updatedMeasurementComponent);
        
    /// <summary>
    /// Deletes the one measurement that meta identifies, whereas DeleteMeasurements removes every
    /// meta that matches the predicate.
    /// </summary>
    Task DeleteMeasurement(
        string vaultId,
        MeasurementMeta meta);
        
    Task DeleteMeasurements(
        string vaultId,
        Expression<Func<MeasurementMeta, bool>> predicate);
    
    /// <summary>
    /// The internal-vault bulk deletions take no vault id. The module variant below restricts
    /// deletion to a single module id.
    /// </summary>
    Task DeleteAllInternalMeasurements();
    
    Task DeleteAllInternalMeasurementsInModule(string moduleId);
    
    /// <summary>
    /// Links are looked up by measurement id alone, without a vault id.
    /// </summary>
    Task<List<DbLink>> GetMeasurementLinks(string measurementId);
}
