namespace ZalroNo.Section.Core.Projections;
