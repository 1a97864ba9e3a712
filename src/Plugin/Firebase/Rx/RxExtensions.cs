/*
 * Wraps Firestore snapshot listeners as Rx observables for collections, queries and documents.
 * Every subscription adds its own listener, which sends snapshots to OnNext and errors to OnError.
 * Whatever AddSnapshotListener returns is handed to Observable.Create as the subscription's
 * teardown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Plugin.Firebase.Common;
using Plugin.Firebase.Firestore;

namespace Plugin.Firebase.Rx
{
    public static class RxExtensions
    {
        /// <summary>
        /// Projects each collection snapshot to its documents' data, with WithId setting each
        /// document reference's Id; the inner Select is lazy and reruns whenever an emitted
        /// sequence is enumerated.
        /// </summary>
        public static IObservable<IEnumerable<T>> AsObservable<T>(this ICollectionReference collectionReference)
            where T : IFirestoreObject<T> =>
            collectionReference.AsSnapshotObservable<T>()
                .Select(x => x.Documents
                    .Select(y => y.Data.WithId(y.Reference.Id)));


        public static IObservable<IQuerySnapshot<T>> AsSnapshotObservable<T>(this ICollectionReference collectionReference) =>
            Observable.Create<IQuerySnapshot<T>>(observer =>
                collectionReference.AddSnapshotListener<T>(observer.OnNext, observer.OnError));



        public static IObservable<IQuerySnapshot<T>> AsSnapshotObservable<T>(this IQuery query) =>
            Observable.Create<IQuerySnapshot<T>>(observer =>
                query.AddSnapshotListener<T>(observer.OnNext, observer.OnError));

        public static IObservable<IDocumentSnapshot<T>> AsSnapshotObservable<T>(this IDocumentReference reference) =>



            Observable.Create<IDocumentSnapshot<T>>(observer =>
                reference.AddSnapshotListener<T>(observer.OnNext, observer.OnError));
    }
}
