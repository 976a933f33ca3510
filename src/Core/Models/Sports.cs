/*
 * Sport descriptors and the legacy per-player projections. A LegacyProjection keeps a list of
 * per-site points and deviations, plus a schedule with per-site salaries. Its get methods pick the
 * entry whose site_id matches and return null when the list is missing or has no such site.
 * getPtsPerSalary combines the two into points per 1000 of salary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JallaTra.Core.Models
{
    public interface ISport
    {
        long Id { get; }
        string Name { get; }
        string Hashtag { get; }
        DateTime SeasonStart { get; }
    }

    public class Sport : ISport
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Hashtag { get; set; }
        public DateTime SeasonStart { get; set; }
    }

    /// <summary>A daily-fantasy site whose salaries the projections use.</summary>
    public class Site
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A player's projection for the current slate (the baseball pitchers).</summary>
    public interface ILegacyProjection
    {
        player player { get; }
        team team { get; }
        LegacySchedule schedule { get; }
        double? ptsPerSalary { get; set; }
        double? projection { get; set; }
        double? deviationFloat { get; set; }
        double? getPtsPerSalary(long siteId);
        double? getProjection(long siteId);
        double? getDeviationFloat(long siteId);
    }

    public class LegacyProjection : ILegacyProjection
    {
        public player player { get; set; }
        public team team { get; set; }
        public LegacySchedule schedule { get; set; }
        public List<LegacySiteProjection> projections { get; set; }
        /// <summary>
        /// These three settable values are separate from the get methods; nothing shown here fills
        /// them from projections.
        /// </summary>
        public double? ptsPerSalary { get; set; }
        public double? projection { get; set; }
        public double? deviationFloat { get; set; }

        /// <summary>
        /// If a site appears twice, the first entry wins.
        /// </summary>
        LegacySiteProjection ForSite(long siteId) => projections?.FirstOrDefault(p => p.site_id == siteId);

        public double? getProjection(long siteId) => ForSite(siteId)?.points;

        public double? getDeviationFloat(long siteId) => ForSite(siteId)?.deviation;

        /// <summary>Projected points per 1000 of salary.</summary>
        public double? getPtsPerSalary(long siteId)
        {
            var salary = schedule?.GetSalary(siteId);
            // salary > 0 is false for null, so a missing or zero salary gives null instead of a
            // division. For example, 30 points at salary 6000 gives 30*1000/6000 = 5. A missing
            // projection also yields null through lifted arithmetic.
            return salary > 0 ? getProjection(siteId) * 1000 / salary : null;
        }
    }

    public class LegacySchedule
    {
        public List<LegacySalary> salaries { get; set; }

        /// <summary>
        /// Null when salaries is null or has no entry for the site.
        /// </summary>
        public double? GetSalary(long siteId) => salaries?.FirstOrDefault(s => s.site_id == siteId)?.salary;
    }

    public class LegacySalary
    {
        public long site_id { get; set; }
        public double salary { get; set; }
    }

    public class LegacySiteProjection
    {
        public long site_id { get; set; }
        public double points { get; set; }
        public double deviation { get; set; }
    }

    public class EBProjections : EBResponse
    {
        public List<LegacyProjection> data { get; set; }
    }
}
