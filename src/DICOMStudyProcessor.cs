/*
 * Groups the DICOM files of one directory into series, records each series' dimensions and voxel
 * spacing, and answers queries about the series named by currentSeriesKey. It also provides a
 * helper that blanks identifying tags and saves an anonymized copy. findDICOMSeriesNames fills the
 * shared seriesInfos dictionary and replaces each slice thickness with the average slice-position
 * gap when that can be computed. The getters index the dictionary with currentSeriesKey, so it
 * must first be set to one of the returned keys or the lookup throws. The dictionary persists
 * between calls, so scanning another directory adds to the earlier results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Dicom;
using Dravinor;

public class DICOMStudyProcessor
{
    // Store information about each series
    public class DicomSeriesInfo
    {
        public string SeriesDescription { get; set; }
        public string SeriesUID { get; set; }
        public int Rows { get; set; }
        public int Columns { get; set; }
        /// <summary>
        /// Counts the files added to this series, starting at 1 for the first one.
        /// </summary>
        public int Slices { get; set; }
        /// <summary>
        /// Starts as the SliceThickness tag value and is replaced by the computed average slice
        /// spacing when one is available.
        /// </summary>
        public double SliceThickness { get; set; }
        /// <summary>
        /// Read as an array from the tag; both getters below index [0] and [1].
        /// </summary>
        public double[] PixelSpacing { get; set; }
        /// <summary>
        /// Paths of the files assigned to this series, in directory-listing order.
        /// </summary>
        public List<string> files;
    }
    /// <summary>
    /// Keys are series descriptions, or description plus UID when two series share a description.
    /// </summary>
    private Dictionary<string, DicomSeriesInfo> seriesInfos = new Dictionary<string, DicomSeriesInfo>();
    public string currentSeriesKey;
    
    // Method to read metadata and information from .dcm files
    public List<string> findDICOMSeriesNames(string filePath)
    {
        // Returns null rather than an empty list when the directory is missing.
        if (!Directory.Exists(filePath))
        {
            Debug.LogError($"Directory does not exist: {filePath}");
            return null;
        }

        // Lists only the top directory; subfolders are not scanned.
        var files = Directory.GetFiles(filePath);

        foreach (var file in files)
        {
            try
            {
                var dicomFile = DicomFile.Open(file);
                var seriesDescription = dicomFile.Dataset.Get<string>(DicomTag.SeriesDescription, string.Empty);
                // Files with a blank description are left out of every series.
                if (string.IsNullOrWhiteSpace(seriesDescription))
                {
                    continue; // Skip files without a Series Description
                }

                var seriesUID = dicomFile.Dataset.Get<string>(DicomTag.SeriesInstanceUID, string.Empty);
                // Keyed on description; a different series sharing a description gets its SeriesUID
                // appended to the key so each series keeps its own entry.
                var seriesKey = seriesDescription;
                if (seriesInfos.ContainsKey(seriesKey) && seriesInfos[seriesKey].SeriesUID != seriesUID)
                {
                    seriesKey = $"{seriesDescription} ({seriesUID})";
                }
                if (!seriesInfos.ContainsKey(seriesKey))
                {
                    DicomSeriesInfo serInfo = new DicomSeriesInfo
                    {
                        SeriesDescription = seriesDescription,
                        SeriesUID = seriesUID,
                        Rows = dicomFile.Dataset.Get<int>(DicomTag.Rows, 0),
                        Columns = dicomFile.Dataset.Get<int>(DicomTag.Columns, 0),
                        Slices = 1, // increment later or outside this scope
                        SliceThickness = dicomFile.Dataset.Get<double>(DicomTag.SliceThickness, 0),
                        PixelSpacing = dicomFile.Dataset.Get<double[]>(DicomTag.PixelSpacing, 0),
                    };

                    seriesInfos.Add(seriesKey, serInfo);
                    // The initializer doesn't set the file list, so it is created here before the
                    // first path is added.
                    seriesInfos[seriesKey].files = new List<string>();
                    seriesInfos[seriesKey].files.Add(file);
                }
                else
                {
                    // Update slice count
                    seriesInfos[seriesKey].files.Add(file);
                    // Slices tracks files.Count, since each later file of the series adds one to
                    // both.
                    seriesInfos[seriesKey].Slices += 1;
                }
            }
            catch (Exception ex)
            {
                // Files that fail to open or read are logged and skipped, so one bad file doesn't
                // stop the scan.
                Dravinor.Logger.LogError($"Error processing file: {file}; Exception: {ex.Message}");
                continue;
            }
        }

        foreach (var seriesInfo in seriesInfos.Values)
        {
            // Runs over every stored series, including those from earlier calls, and reopens all
            // their files.
            var calcSliceSpacing = CalculateSliceSpacing(seriesInfo.files.ToList());
            if (calcSliceSpacing != null)
            {
                seriesInfo.SliceThickness = (double)calcSliceSpacing;
            }
        }

        return seriesInfos.Keys.ToList();
    }

    /// <summary>
    /// Sorts the files by the z value of ImagePositionPatient and averages the gaps between
    /// neighbours; z values 0, 2.5 and 5 give gaps 2.5 and 2.5, so 2.5. Returns null if any file
    /// lacks a parseable three-part position, if fewer than two files are given, or on any
    /// exception.
    /// </summary>
    public static double? CalculateSliceSpacing(List<string> dicomFilePaths)
    {
        try
        {
            List<(double Position, DicomDataset Dataset)> slices = new List<(double Position, DicomDataset Dataset)>();

            // Extract ImagePositionPatient values and store with the corresponding dataset
            foreach (var filePath in dicomFilePaths)
            {
                DicomFile dicomFile = DicomFile.Open(filePath);
                DicomDataset dataset = dicomFile.Dataset;

                string[] imagePositionPatient = dataset.Get<string[]>(DicomTag.ImagePositionPatient, 0);
                if (imagePositionPatient.Length == 3 &&
                    double.TryParse(imagePositionPatient[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x) &&
                    double.TryParse(imagePositionPatient[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y) &&
                    double.TryParse(imagePositionPatient[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double z))
                {
                    slices.Add((Position: z, Dataset: dataset));
                }
                else
                {
                    Console.WriteLine($"Warning: Invalid ImagePositionPatient format in file: {filePath}");
                    return null;
                }
            }

            // Sort slices by their position
            slices.Sort((x, y) => x.Position.CompareTo(y.Position));

            // Calculate distances between consecutive slices
            List<double> spacings = new List<double>();
            for (int i = 1; i < slices.Count; i++)
            {
                double currentPosition = slices[i - 1].Position;
                double nextPosition = slices[i].Position;
                double spacing = Math.Abs(nextPosition - currentPosition);
                spacings.Add(spacing);
            }

            if (spacings.Count == 0)
                return null;

            // Check for duplicate positions
            HashSet<double> uniquePositions = new HashSet<double>(slices.Select(pos => pos.Position));
            // Duplicate positions only produce a warning; a repeated z adds a zero gap, so 0, 0
            // and 4 average to 2.
            if (uniquePositions.Count != slices.Count)
            {
                Console.WriteLine("Warning: Duplicate slice positions detected. Calculated slice spacing may be inaccurate.");
            }

            // Return the average slice spacing
            return spacings.Average();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error calculating slice spacing: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Builds a text block with dimensions (rows x columns x slices) and voxel size rounded to 4
    /// places. If building either line throws, for example when PixelSpacing is null or has fewer
    /// than two values, the exception message is shown in its place.
    /// </summary>
    public string GetMetadataForCurrentKey()
    {
        DicomSeriesInfo selectedSeries = seriesInfos[currentSeriesKey];

        string xyHeader;
        try
        {
            xyHeader = $"{selectedSeries.Rows} x {selectedSeries.Columns} x {selectedSeries.Slices}";
        }
        catch (Exception ex)
        {
            xyHeader = ex.Message;
        }

        string thicknessHeader;
        try
        {
            thicknessHeader = $"{Math.Round(selectedSeries.PixelSpacing[0], 4)}mm x {Math.Round(selectedSeries.PixelSpacing[1], 4)}mm x {Math.Round(selectedSeries.SliceThickness, 4)}mm";
        }
        catch (Exception ex)
        {
            thicknessHeader = ex.Message;
        }

        return $"\nDimensions:\t{xyHeader}\nVoxel size:\t\t{thicknessHeader}\n\n";
    }

    /// <summary>
    /// Returns six numbers in fixed order: rows, columns, slices, two pixel spacings and slice
    /// thickness; unlike the metadata text, a null or short PixelSpacing throws here.
    /// </summary>
    public List<float> GetSeriesInfo()
    {
        List<float> info = new List<float>();
        DicomSeriesInfo selectedSeries = seriesInfos[currentSeriesKey];
        info.Add(selectedSeries.Rows);
        info.Add(selectedSeries.Columns);
        info.Add(selectedSeries.Slices);
        info.Add((float)selectedSeries.PixelSpacing[0]);
        info.Add((float)selectedSeries.PixelSpacing[1]);
        info.Add((float)selectedSeries.SliceThickness);
        return info;
    }

    /// <summary>
    /// Returns the stored list itself, so changes made by the caller also change the series entry.
    /// </summary>
    public List<string> GetSelectedFiles()
    {
        return seriesInfos[currentSeriesKey].files;
    }

    /// <summary>
    /// Blanks a fixed set of patient, study, institution and staff tags in the loaded dataset, then
    /// runs the library's anonymizer over the file and saves the result to outputFilePath; nothing
    /// is written back to inputFilePath.
    /// </summary>
    public static void AnonymizeDicomFile(string inputFilePath, string outputFilePath)
    {
        Dravinor.Logger.LogDebug("Anonymizing dicom file: " + inputFilePath);
        // Open the DICOM file
        var dicomFile = DicomFile.Open(inputFilePath);

        // Create anonymizer with custom rules for tag replacement
        var anonymizer = new DicomAnonymizer();

        // You can use the Anonymize method to anonymize specific data (e.g., patient name, ID, etc.)
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientName, ""); // Anonymize patient's name
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientID, "");   // Anonymize patient ID

        // Additional anonymization for known PHI tags
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientBirthDate, ""); // Remove date of birth
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientSex, "");        // Remove gender
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientAge,"");        // Remove age
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientSize,"");        // Remove height
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientWeight,"");      // Remove weight
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientAddress,"");     // Remove address
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientMotherBirthName,"");  // Remove mother's name
        dicomFile.Dataset.AddOrUpdate(DicomTag.MedicalRecordLocatorRETIRED, ""); // Medical record locator
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientTelephoneNumbers, "");
        dicomFile.Dataset.AddOrUpdate(DicomTag.OtherPatientNames, "");
        dicomFile.Dataset.AddOrUpdate(DicomTag.PatientBirthTime,"");
        dicomFile.Dataset.AddOrUpdate(DicomTag.Occupation, "");
        dicomFile.Dataset.AddOrUpdate(DicomTag.AdditionalPatientHistory, "");

        // Anonymize study-related metadata
        dicomFile.Dataset.AddOrUpdate(DicomTag.StudyID, "");
        dicomFile.Dataset.AddOrUpdate(DicomTag.StudyDescription, "");
        dicomFile.Dataset.AddOrUpdate(DicomTag.ReferringPhysicianName, "");
        dicomFile.Dataset.AddOrUpdate(DicomTag.AccessionNumber, "");

        // Anonymize institution information
        dicomFile.Dataset.AddOrUpdate(DicomTag.InstitutionName, "");
        dicomFile.Dataset.AddOrUpdate(DicomTag.InstitutionAddress, "");

        // Additional anonymization for physician names and access points
        dicomFile.Dataset.AddOrUpdate(DicomTag.PhysiciansOfRecord, "");
        dicomFile.Dataset.AddOrUpdate(DicomTag.PerformingPhysicianName, "");
        dicomFile.Dataset.AddOrUpdate(DicomTag.OperatorsName, "");

        // Save the anonymized DICOM file to the specified output path
        anonymizer.Anonymize(dicomFile).Save(outputFilePath);
    }

}
