/*
 * Generic filter contract that takes a sequence and returns one, described by a Name and untyped
 * FilterParameters.
 */
using System.Collections.Generic;

namespace EverDoc.Model.FilterPipe;

public interface IFilter<T>
{
    object FilterParameters { get; }

    string Name { get; }

    IEnumerable<T> Filter(IEnumerable<T> list);
}
