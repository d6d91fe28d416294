namespace Ixviro.Cooltweak.Common.Engine.Operators
{
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;

  using Ixviro.Core.Enums;
  using Ixviro.Cooltweak.Configuration;
  using Ixviro.Media;
  using Ixviro.Media.Metadata;

  public abstract class ServicePublishingOperatorBase : MultipleOperatorBase
  {
    public new ServicePublishingOperationInfo PublishingParameters
    {
      get
      {
        return (ServicePublishingOperationInfo)this.Parameters;
      }
    }
    
    protected ServicePublishingOperatorBase(ServicePublishingOperationInfo operationInfo)
      : base(operationInfo)
    {
    }
    
    protected override FileProcessingResults ProcessFileInternal(EngineFileMetaInfo file, EngineContext context)
    {
      string temporarilySaveToFile = string.Empty;

      FileProcessingResults result = new FileProcessingResults();

      // Without a scratch folder there is nowhere to copy to, so the file is reported as an error
      // before anything is touched.
      if (string.IsNullOrEmpty(context.OperatorTemporaryDirectory))
      {
        result.ExecutionState = ExecutionStates.Error;
        return result;
      }

      temporarilySaveToFile = string.Format("{0}\\{1}", context.OperatorTemporaryDirectory, file.Name);

      // File.Copy is called without overwrite, so a file of the same name already in the scratch
      // folder leaves the copy a free name; files processed in parallel look up and copy in turn.
      lock (UniqueFileCheckerLock)
      {
        temporarilySaveToFile = Engine.GetFileUniqueName(temporarilySaveToFile);
        File.Copy(file.FullName, temporarilySaveToFile);
      }

      FileFormats currentFormat = FileFormats.Undefined;
      FileFormats fallbackFormat = FileFormats.Undefined;
      FileFormats targetFormat = FileFormats.Undefined;

      List<FileFormats> supportedServiceFormats;

      currentFormat = file.Format.Format;

      // The file's own format comes first, so a service that accepts it is chosen over the
      // fallback and no conversion is needed.
      supportedServiceFormats = new List<FileFormats>() { currentFormat };

      fallbackFormat = InstallSettings.GetFileFormatEncoderFallbackMapping(file.Format.Format);

      // The fallback is added only when it is known and differs, so the candidate list holds no
      // duplicate.
      if (fallbackFormat != FileFormats.Undefined && currentFormat != fallbackFormat)
      {
        supportedServiceFormats.Add(fallbackFormat);
      }

      targetFormat = PublishingParameters.GetSupportedServiceFormats(supportedServiceFormats).FirstOrDefault();

      // When the service accepts neither candidate, FirstOrDefault gives the enum default, and
      // Jpeg is then forced as the output.
      if (targetFormat == FileFormats.Undefined)
      {
        targetFormat = FileFormats.Jpeg;
      }
      
      // This compares the metadata's format, not file.Format, with the target.
      if (file.MetaData.FileFormat != targetFormat)
      {
        ConvertOperationInfo convertOperationInfo = new ConvertOperationInfo();
        convertOperationInfo.TargetFormat = targetFormat;
        if (targetFormat == FileFormats.Jpeg)
        {
          convertOperationInfo.Parameters.Add(ConvertOperationInfo.ParameterTypes.OutputFileName, "{path}\\{name}.{targetext}");
        }

        ConvertOperator convertOperator = new ConvertOperator(convertOperationInfo);

        // The convert step works on the scratch copy, so the source file is left unchanged.
        FileMetaInfo fileMetaInfo = new FileMetaInfo();
        fileMetaInfo.File = new FileInfo(temporarilySaveToFile);
        fileMetaInfo.Format = file.Format;
        fileMetaInfo.MetaData = file.MetaData;

        EngineFileMetaInfo engineFile = new EngineFileMetaInfo(fileMetaInfo, file.MetaDataOverrides, file.OperationOverrides);
        
        // A fresh context carries only TemporaryDirectory. A copy the convert step leaves in
        // another format is not ready for the service, so this step fails with it and removes it
        // from the scratch folder, whose files all go on to the service.
        OperationResult convertResult = convertOperator.ProcessFile(engineFile, new EngineContext()
        {
          TemporaryDirectory = context.TemporaryDirectory
        });

        if (convertResult.ExecutionState != ExecutionStates.Success && engineFile.Format.Format != targetFormat)
        {
          File.Delete(temporarilySaveToFile);
          result.ExecutionState = ExecutionStates.Error;
          return result;
        }
      }

      result.ExecutionState = ExecutionStates.Success;
      return result;
    }
  }
}
