/*
 * Stores a single pending purchase as indented JSON in a fixed file under the user's local
 * application data folder, and reads it back. Load returns null when the file is absent or cannot
 * be read or parsed. HasPendingPurchase counts a record as pending only when both purchase id and
 * payment code are non-blank.
 */
using System;
using System.IO;
using System.Text.Json;

namespace WpfApp1.License;

public sealed class PurchaseState
{
    public string PurchaseId { get; set; } = "";

    public string PaymentCode { get; set; } = "";

    public string CustomerEmail { get; set; } = "";
}

public static class PurchaseStateStore
{
    private static readonly string FilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "TorlaNor",
        "ETIC",
        "purchase-state.json");

    public static void Save(PurchaseState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        string? directory = Path.GetDirectoryName(FilePath);

        if (!string.IsNullOrWhiteSpace(directory))
            Directory.CreateDirectory(directory);

        string json = JsonSerializer.Serialize(
            state,
            new JsonSerializerOptions
            {
                WriteIndented = true
            });

        // Overwrites any earlier record, so only the latest purchase is kept.
        File.WriteAllText(FilePath, json);
    }

    public static PurchaseState? Load()
    {
        if (!File.Exists(FilePath))
            return null;

        try
        {
            string json = File.ReadAllText(FilePath);

            // Can also yield null when the file holds the JSON literal null.
            return JsonSerializer.Deserialize<PurchaseState>(json);
        }
        catch
        {
            return null;
        }
    }

    public static bool HasPendingPurchase()
    {
        PurchaseState? state = Load();

        return
            state != null &&
            !string.IsNullOrWhiteSpace(state.PurchaseId) &&
            !string.IsNullOrWhiteSpace(state.PaymentCode);
    }
}
