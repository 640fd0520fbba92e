/*
 * Builds a static table of form metadata for the app's record types. Each model type is paired
 * with a display label and an ordered array of Field entries. Each entry carries a name string
 * such as Title, a label, a kind string such as number, choice, date or course, and, only for
 * choices, its list of allowed values. Every entry is built through the helper F, so kind defaults
 * and the empty-to-null rule for value lists are applied in one place.
 */
using System;
using System.Collections.Generic;
using KPlanner.Core;

namespace KPlanner.App;

/// <summary>
/// Holds only static members, so the table is shared process-wide and is built once when the class
/// is first used.
/// </summary>
public static class Schema
{
  /// <summary>
  /// Kind defaults to "text" when omitted, so F("Title","Ad") yields kind "text" with null values.
  /// An empty params array is turned into null, so F("Ects","AKTS","number") also gets null values,
  /// while F("CourseType","Tür","choice","Zorunlu","Seçmeli") gets a two-element array. Code
  /// reading these values must therefore handle null rather than an empty array. Passing an
  /// existing string array such as Catalog.Plants as the params argument hands that array over as
  /// the value list.
  /// </summary>
  static Field F(string p, string l, string k = "text", params string[] values) => new(p, l, k, values.Length == 0 ? null : values);

  /// <summary>
  /// Keys are exact Type objects, so a lookup with the runtime type of a subclass instance will not
  /// find its base type's entry. Within each array, field order is the order written here. The
  /// entries use indexer assignment, so a repeated key would silently replace the earlier entry
  /// instead of throwing. Only the field reference is readonly: the dictionary itself, and each
  /// Field array inside it, can still be changed at runtime. The kind strings include reference
  /// kinds such as course, topic and resource on id fields like CourseId, TopicId and ResourceId.
  /// Color passes "text" explicitly, which matches the default.
  /// </summary>
  public static readonly Dictionary<Type, (string Label, Field[] Fields)> Types = new()
  {
    [typeof(Course)] = ("Ders",
    [
      F("Title","Ad"), F("Code","Kod"), F("CourseType","Tür","choice","Zorunlu","Seçmeli"),
      F("Ects","AKTS","number"), F("Credits","Kredi","number"), F("TheoryHours","Teorik saat","number"), F("PracticeHours","Uygulama saat","number"),
      F("Instructor","Öğretim üyesi"), F("Room","Derslik"), F("Color","Renk hex","text"),
      F("Icon","İkon","choice","Kitap","Belge","Dünya","Kalem","Kütüphane"),
      F("Plant","Bitki","choice", Catalog.Plants),
      F("ManualProgress","İlerleme elle","bool"), F("Progress","İlerleme %","number"),
      F("AttendanceLimit","Devamsızlık sınırı (saat)","number"), F("GradePoint","Harf notu puanı","number"),
    ]),
    [typeof(CourseSchedule)] = ("Ders saati",
    [
      F("CourseId","Ders","course"),
      F("Day","Gün","day"), F("Start","Başlangıç","time"), F("End","Bitiş","time"), F("Room","Derslik"),
    ]),
    [typeof(CalendarEvent)] = ("Etkinlik",
    [
      F("Title","Başlık"), F("CourseId","Ders","course"),
      F("Type","Tür","choice","Ders","Sınav","Ödev","Okuma","Kişisel","Hatırlatma","Etkinlik"),
      F("StartDate","Tarih ve saat","datetime"), F("EndDate","Bitiş","datetime"), F("Notes","Notlar","multiline"),
    ]),
    [typeof(StudentTask)] = ("Görev",
    [
      F("Title","Başlık"), F("Description","Açıklama","multiline"), F("CourseId","Ders","course"),
      F("Category","Kategori","choice","Ödev","Araştırma","Okuma","Kişisel","Diğer"),
      F("StartDate","Başlangıç","date"), F("DueDate","Tarih ve saat","datetime"),
      F("Priority","Öncelik","choice","Düşük","Normal","Yüksek","Acil"),
      F("EstimatedMinutes","Tahmini dakika","number"), F("Tags","Etiketler"),
      F("Status","Durum","choice","Başlanmadı","Devam ediyor","Tamamlandı","Gecikti"),
    ]),
    [typeof(SubTask)] = ("Alt görev", [F("Title","Başlık"),F("Done","Tamam","bool")]),
    [typeof(Exam)] = ("Sınav",
    [
      F("Title","Başlık"), F("CourseId","Ders","course"), F("Type","Tür","choice","Quiz","Vize","Final","Bütünleme","Sözlü","Proje","Ödev"),
      F("Date","Tarih ve saat","datetime"), F("Topics","Sınav konuları","multiline"),
      F("TargetGrade","Hedef sınav notu","number"), F("ActualGrade","Gerçek sınav notu","number"),
      F("TargetMinutes","Hedef çalışma dk","number"), F("StudyDays","Çalışma gün sayısı","number"),
    ]),
    [typeof(CourseTopic)] = ("Konu",
    [
      F("Title","Konu adı"), F("CourseId","Ders","course"),
      F("Status","Durum","choice","Çalışılmadı","Başlandı","Çalışıldı","Tekrar gerekli","Öğrenildi"),
      F("ReviewDate","Tekrar tarihi","date"), F("Notes","Notlar","multiline"),
    ]),
    [typeof(AcademicResource)] = ("Kaynak",
    [
      F("Title","Başlık"), F("Type","Tür","choice","Kitap","Makale","Tez","Birincil kaynak","İkincil kaynak","Belge","Arşiv belgesi","Ansiklopedi","Ders notu","PDF","Web sitesi","Video","Diğer"),
      F("CourseId","Ders","course"), F("TopicId","Konu","topic"),
      F("Author","Yazar"), F("Editor","Editör"), F("Year","Yıl"), F("Publisher","Yayınevi"), F("Journal","Dergi"), F("Volume","Cilt"), F("Issue","Sayı"),
      F("Pages","Sayfa"), F("Url","Bağlantı"),
      F("Status","Durum","choice","Okunacak","Okunuyor","Okundu","Tekrar bakılacak","Not çıkarıldı"),
      F("Tags","Etiketler (virgülle ayırın)"), F("Favorite","Favori","bool"),
      F("TotalPages","Toplam sayfa","number"), F("ReadPages","Okunan sayfa","number"),
      F("StartDate","Okuma başlangıcı","date"), F("TargetDate","Hedef tarihi","date"), F("Notes","Notlar","multiline"),
    ]),
    [typeof(Note)] = ("Not",
    [
      F("Title","Başlık"), F("Text","Not","multiline"), F("CourseId","Ders","course"), F("TopicId","Konu","topic"), F("ResourceId","Kaynak","resource"),
      F("Tags","Etiketler"), F("Favorite","Favori","bool"),
    ]),
    [typeof(Habit)] = ("Alışkanlık", [F("Title","Ad"), F("Notes","Notlar","multiline")]),
    [typeof(Goal)] = ("Hedef",
    [
      F("Title","Ad"), F("CourseId","Ders","course"), F("Period","Dönem","choice","Günlük","Haftalık","Aylık","Dönemlik"),
      F("Metric","Ölçüt","choice","Çalışma (dakika)","Tamamlanan görev","Okunan sayfa","Manuel"),
      F("Target","Hedef sayı","number"), F("Current","Tanım içi mevcut","number"),
      F("StartDate","Başlangıç","date"), F("EndDate","Bitiş","date"),
    ]),
    [typeof(AttendanceRecord)] = ("Devamsızlık",
    [F("CourseId","Ders","course"),F("Date","Tarih","date"),F("Hours","Saat","number"),F("Notes","Notlar","multiline")]),
    [typeof(Grade)] = ("Not bileşeni", [F("Title","Ad"),F("CourseId","Ders","course"),F("Weight","Ağırlık %","number"),F("Score","Puan","number")]),
    [typeof(BudgetTransaction)] = ("Bütçe kaydı",
    [F("Title","Açıklama"),F("Type","Tür","choice","Gelir","Gider"),
     F("Category","Kategori","choice","Burs","Maaş","Aile desteği","Yemek","Ulaşım","Kira / Yurt","Fatura","Kitap","Kırtasiye","Eğlence","Abonelik","Diğer"),
     F("Amount","Tutar","number"),F("Date","Tarih","date"),F("Notes","Notlar","multiline")]),
    [typeof(OttomanVocabulary)] = ("Osmanlıca kelime",
    [F("Title","Kelime (latin)"),F("Reading","Okunuşu"),F("Meaning","Anlam"),F("CourseId","Ders","course"),F("Example","Örnek","multiline"),
     F("Status","Durum","choice","Yeni","Çalışılıyor","Öğrenildi","Tekrar gerekli"),F("Notes","Notlar","multiline")]),
    [typeof(HistoricalEvent)] = ("Tarihsel olay",
    [F("Year","Yıl","number"),F("Title","Olay"),F("CourseId","Ders","course"),F("Description","Açıklama","multiline"),F("Period","Dönem"),
     F("People","Kişiler"),F("Places","Yerler"),F("ResourceId","Kaynak","resource"),F("Tags","Etiketler")]),
    [typeof(StudyType)] = ("Çalışma türü", [F("Title","Ui_826B0925C554")]),
  };
}
