/*
 * Computes the population standard deviation of a sequence of doubles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AppearanceElementsApp.Backend.Shared;

public class Shared_Math
{
    public static double StdDev(IEnumerable<double> values)
    {
        double mean = values.Sum() / values.Count();
        double sum_of_squares = values.Cast<double>().Select(value => (value - mean) * (value - mean)).Sum();

        // Divides by the count, not count minus one: values 2 and 4 give mean 3 and result 1. An
        // empty sequence gives 0/0, so NaN.
        return (double)Math.Sqrt(sum_of_squares / values.Count());
    }
}
