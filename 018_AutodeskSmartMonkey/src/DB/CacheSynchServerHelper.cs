using Autodesk.SmartMonkey.DBAPI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Autodesk.SmartMonkey.DB
{
    public static class CacheSynchServerHelper
    {

         public static void SynchWithServer<TDecorator, TDto> (this IRepository<TDecorator, TDto> cacheRepository, IEnumerable<TDto> server, 
             Func<TDto, TDecorator> creator, bool bShouldKeepOld = false )
            where TDecorator : ISynchable<TDto>
         {
             ObservableCollection<TDecorator> cache = cacheRepository.Items;

             IEditableCollectionView view = CollectionViewSource.GetDefaultView(cache) as IEditableCollectionView;
             List<string> toRemove = new List<string>();
             foreach (var item in cache)
             {
                 TDto server_dto = server.FirstOrDefault(x => item.IdenticalWith(x));
                 if (server_dto !=null)
                 {
                     if (view!= null &&  !item.Equals(view.CurrentEditItem)  && !item.Equals(view.CurrentAddItem))
                     { 
                            item.Synch(server_dto);
                     }
                 }
                 else if ( !bShouldKeepOld )
                 {
                     if (view!=null && !item.Equals(view.CurrentEditItem)  && !item.Equals(view.CurrentAddItem))
                     {
                         toRemove.Add(item.GetId());
                     }
                 }
             }

             if (toRemove.Count > 0)
             {
                 cacheRepository.Remove(toRemove);
             }

             foreach (var dto in server)
             {
                 var cacheItem = cacheRepository.Get(dto);
                 if (cacheItem == null)
                 {
                     cacheRepository.Add(creator(dto));
                 }
             }
         }

         public static void SynchWithReferenceIds<TDecorator,TDto> (this ObservableCollection<TDecorator> cache, IEnumerable<string> IdsFromServer, IRepository<TDecorator,TDto> referringRepository)
            where TDecorator : ISynchable<TDto>
         {
             
             for (int i = cache.Count -1; i >=0; i--)
             {
                 string server_id = IdsFromServer.FirstOrDefault(x => cache[i].GetId() == x);
                 if (server_id == null)
                 {
                     cache.RemoveAt(i);
                     continue ;
                 }
             }

             foreach (var dtoId in IdsFromServer)
             {
                 var cacheItem = cache.FirstOrDefault(x => x.GetId() == dtoId);
                 if (cacheItem == null)
                 {
                     cacheItem = referringRepository.Get(dtoId);
                     if (cacheItem!=null)
                     {
                         cache.Add(cacheItem);
                     }
                 }
             }
         }

         // should only be called by decorator which is in full control of its collection, e.g ActivityCache
         public static void SynchWithServer<TDecorator, TDto> (this ObservableCollection<TDecorator> cache, IEnumerable<TDto> server, Func<TDto, TDecorator> creator
             , bool bShouldKeepOld = false)
            where TDecorator : ISynchable<TDto>
         {
             for (int i = cache.Count - 1; i >= 0; i--)
             {
                 var server_dto = server.FirstOrDefault(x => cache[i].IdenticalWith(x));
                 if (server_dto != null)
                 {
                     cache[i].Synch(server_dto);
                 }
                 else if (!bShouldKeepOld)
                 {
                     cache.RemoveAt(i);
                 }
             }

             foreach (var dto in server)
             {
                 var cacheItem = cache.FirstOrDefault(x => x.IdenticalWith(dto));
                 if (cacheItem == null)
                 {
                     cache.Add(creator(dto));
                 }
             }
         }

         public static void SynchByValue<T> (this ObservableCollection<T> src, IEnumerable<T>dest, bool bShouldKeepOld = false)
            where T: IEquatable<T>
         {
             if (!bShouldKeepOld)
             {
                 for (int i = src.Count - 1; i >= 0; i--)
                 {
                     var server_dto = dest.FirstOrDefault(x => src[i].Equals(x));
                     if (server_dto == null)
                     {
                         src.RemoveAt(i);
                     }
                 }
             }
             
             foreach (var dto in dest)
             {
                 var cacheItem = src.FirstOrDefault(x => x.Equals(dto));
                 if (cacheItem == null)
                 {
                     src.Add(dto);
                 }
             }
         }
    }
}
