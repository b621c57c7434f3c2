/*
 * Feeds item changes from the server's change-tracking hooks into a QrgSynchronizer so that
 * derived relationship data can follow the items it depends on. The constructor builds a
 * relationship family cache, a metadata helper, a query builder qualifier, a data loader and the
 * synchronizer, which share one working set. BeforeAction and AfterAction each filter the event
 * and queue the affected ids, flagged as captured before or after the data change. FlushTracks
 * then runs the synchronizer over what was queued. All three entry points do nothing while a build
 * is in progress, and events on the feature's own item types are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.Helpers;
using Aras.DerivedRelationships.Synchronization;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.IOM;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.Server.Core;
using Aras.Server.Core.ChangeTracker;
using Aras.Server.Core.Interfaces;
using Actions = Aras.Server.Core.ChangeTracker.Actions;

namespace Aras.DerivedRelationships
{
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "It is instantiated through Reflection in ItemsTrackerFactory.cs")]
	internal class ChangeTracker : IDerivedRelationshipsChangeTracker
	{
		/// <summary>
		/// Family metadata used to decide which item types are tracked at all, which ones are
		/// locked by a Persisting family, and whether an update can be skipped.
		/// </summary>
		private MetadataHelper _metadataHelper;

		private QrgSynchronizer qrgSynchronizer;
        
        private QueryBuilderQualifier queryBuilderQualifier;

        private BuildHelper buildHelper;
        private ICallContextInternal callContextInternal;

        private QrgWorkingSet workingSet;

		public ChangeTracker(ICallContextInternal callContextInternal, IDerivedRelationshipsPermissionsChecker permissionsChecker)
		{
			this.callContextInternal = callContextInternal;
			var relationshipFamilyCache = new RelationshipFamilyCache(callContextInternal.BaseCache, IomFactory.CreateInnovator(callContextInternal.IOMConnection), callContextInternal.GetItem, callContextInternal.CacheProperties, callContextInternal.XProperties, callContextInternal.CacheLifecycle, callContextInternal.Guid, callContextInternal.DB, callContextInternal.ErrorLookup);
            this.buildHelper = new BuildHelper();
            _metadataHelper = new MetadataHelper(relationshipFamilyCache);

            // The qualifier is built once, from the families active when the tracker is
            // constructed. It is reused both by the loader and by the immutability check in
            // AddToProcessList.
            this.queryBuilderQualifier = new QueryBuilderQualifier(_metadataHelper.GetActiveRelationshipFamilies());

            // The database handle is wrapped in Lazy, so it is fetched only when the loader first
            // asks for it.
            var loader = new Persistence.QrgDataLoader(new Lazy<IInnovatorDatabase>(() => callContextInternal.DB.InnDatabase), this.queryBuilderQualifier, new Persistence.QbExecutor(new QueryBuilderExecuteMethod(callContextInternal)), callContextInternal, permissionsChecker);

			this.workingSet = new QrgWorkingSet();
            // The logger choice is also deferred: on first use it wraps the call context logger if
            // that logger is enabled, and otherwise uses an EmptyLogger.
            var lazyLogger = new Lazy<Synchronization.ILogger>(() => callContextInternal.Logger.IsEnabled ? (Synchronization.ILogger)new Loggers.Logger(callContextInternal.Logger) : new Loggers.EmptyLogger());
			this.qrgSynchronizer = new QrgSynchronizer(this.workingSet, loader, new QrgLockingBehaviorDefault(), lazyLogger);
		}

		/// <summary>
		/// Queues items after the change has been applied. Null ids or a null type, a running
		/// build, or a change to the feature's own metadata item types leave nothing queued.
		/// </summary>
		public void AfterAction(Actions action, ItemTypeInfo itemType, string[] idlist, IActionState actionState)
		{
			if (idlist == null || itemType == null)
				return;

            if (this.buildHelper.IsBuildInProgress(this.callContextInternal.CacheItemType, this.callContextInternal.CacheProperties))
                return;

            if (IsDerivedRelationshipMetaInfoChange(itemType))
                return;

			this.AddToProcessList(idlist, itemType.Id, false, action);
		}

        /// <summary>
        /// Runs before the change and always returns null as the action state. On top of the
        /// filters shared with AfterAction, it refuses any change to an item type used by a family
        /// in Persisting state; the exception propagates before anything is queued.
        /// </summary>
        public IActionState BeforeAction(Actions action, ItemTypeInfo itemType, string[] idlist)
        {
            IActionState result = null;

            if (idlist == null || itemType == null)
                return result;

            if (this.buildHelper.IsBuildInProgress(this.callContextInternal.CacheItemType, this.callContextInternal.CacheProperties))
                return result;

            if (IsDerivedRelationshipMetaInfoChange(itemType))
                return result;

            if (this._metadataHelper.ItemTypeIdsUnderPersistingFamilies.Value.Contains(itemType.Id))
                throw new InvalidOperationException("Item can not be modified when is used by Relationship Family in Persisting state.");

            AddToProcessList(idlist, itemType.Id, true, action);

            return result;
        }

        /// <summary>
        /// Passes ids to the synchronizer, but only for item types under active families. For
        /// example, an update to a type whose conditioned properties are all immutable is dropped,
        /// and a deletion reaches the synchronizer only from the before call.
        /// </summary>
        private void AddToProcessList(string[] idlist, string itemTypeId, bool beforeDataChange, Actions action)
        {
            // Do not process itemTypes not under defined relationship families.
            if (!this._metadataHelper.ItemTypeIdsUnderActiveFamilies.Value.Contains(itemTypeId))
                return;

            List<ItemInfo> itemsInfoList = new List<ItemInfo>();

            // && binds tighter than ||, so this skips a creation seen before the change and a
            // deletion seen after it. Each item is therefore queued at a point where it exists in
            // the database.
            if (beforeDataChange && action == Actions.Creation || !beforeDataChange && action == Actions.Deletion)
                return;

            switch (action)
            {
                case Actions.Deletion:
                case Actions.Creation:
                    break;
                default:
                    //In Update events, we need to analyze whether updated item is conditioned by DF.
                    //If is not- skip the item.
                    if (this._metadataHelper.IsAllConditionedPropertiesImmutable(itemTypeId, this.queryBuilderQualifier))
                    {
                        this.callContextInternal.Logger.debuglog("Persisting, skipped Item Type Id for performance", itemTypeId);
                        return;
                    }
                    break;
            }

            // Each id becomes one ItemInfo carrying the same type id; duplicate ids in idlist are
            // passed on as duplicates.
            foreach (var itemId in idlist)
            {
                itemsInfoList.Add(new ItemInfo() { ItemId = itemId, ItemTypeId = itemTypeId });
            }

            // The flag tells the synchronizer which side of the data change these items were
            // captured on.
            this.qrgSynchronizer.AddToProcessList(itemsInfoList, beforeDataChange);
        }

        /// <summary>
        /// Runs the queued synchronization work. Call it after the Before and After hooks so the
        /// items they queued are present.
        /// </summary>
        public void FlushTracks()
		{
            if (this.buildHelper.IsBuildInProgress(this.callContextInternal.CacheItemType, this.callContextInternal.CacheProperties))
                return;

            this.qrgSynchronizer.Execute();
		}

        /// <summary>
        /// Compares the item type's InstanceData, ignoring case, against five names belonging to
        /// the feature itself, such as "dr_Relationship" and "unidr_Relationship". Changes to these
        /// item types are never queued.
        /// </summary>
        private static bool IsDerivedRelationshipMetaInfoChange(ItemTypeInfo itemTypeInfo)
        {
            return string.Equals(itemTypeInfo.InstanceData, "dr_Relationship", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(itemTypeInfo.InstanceData, "unidr_Relationship", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(itemTypeInfo.InstanceData, "dr_FamilyElement", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(itemTypeInfo.InstanceData, "dr_FamilyElement_qry_QueryItem", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(itemTypeInfo.InstanceData, "dr_RelationshipFamily", StringComparison.OrdinalIgnoreCase);
        }
	}
}
